// Stand-in for the native library GpsLibCE: a point on a datum (GpsToolsNET.Position), and the
// custom datums and grids it may be given.
#pragma once

#include "common.h"

namespace gpslib
{
    const int16_t DATUM_WGS_84 = 1;
    const int16_t DATUM_CUSTOM = 28;
    const int16_t GRID_NO_GRID = 0;
    const int16_t GRID_CUSTOM = 52;

    // An ellipsoid and a 7-parameter shift to WGS 84 (GpsToolsNET.CustomDatum).
    struct CustomDatum : Object
    {
        double semiMajorAxis = 0;  // metres
        double e2 = 0;             // eccentricity squared
        double deltaX = 0, deltaY = 0, deltaZ = 0;  // metres
        double rotX = 0, rotY = 0, rotZ = 0;        // arc-seconds
        double scale = 0;                           // ppm

        bool Transformable() const { return semiMajorAxis > 0 && e2 >= 0 && e2 < 1; }
    };

    // A projection of a datum's coordinates (GpsToolsNET.CustomGrid).
    struct CustomGrid : Object
    {
        double falseEasting = 0, falseNorthing = 0;      // metres
        double longitudeOfOrigin = 0, latitudeOfOrigin = 0;  // degrees
        double scale = 1;
        double latitudeSP1 = 0, latitudeSP2 = 0;             // degrees
        int16_t datum = DATUM_WGS_84;
        std::shared_ptr<CustomDatum> customDatum;
        int algorithm = 3;  // TRANSVERSE_MERCATOR
    };

    struct Position : Object
    {
        double latitude = 0;   // degrees in the position's datum, north positive
        double longitude = 0;  // degrees in the position's datum, east positive
        double altitude = 0;   // metres
        int16_t datum = DATUM_WGS_84;
        int16_t grid = GRID_NO_GRID;
        int16_t zone = 0;      // 0: follows from the longitude
        std::shared_ptr<CustomDatum> customDatum;
        std::shared_ptr<CustomGrid> customGrid;
    };

    // Checks and sets a latitude or longitude in degrees (range errors are -1).
    void SetLatitude(Position &position, double degrees);
    void SetLongitude(Position &position, double degrees);

    // Datums and grids, by PROJ (geodesy.cpp).
    void CheckDatum(int16_t datum);
    void CheckGrid(int16_t grid);
    // The point of position in another datum (custom: that custom datum).
    void ToDatum(const Position &position, int16_t datum, const std::shared_ptr<CustomDatum> &custom,
                 double &latitude, double &longitude);
    // The point of position projected into its grid, and back.
    void ToGrid(const Position &position, double &easting, double &northing);
    void FromGrid(Position &position, double easting, double northing);
    // The zone the grid is used in (0 for a grid without zones).
    int Zone(const Position &position);
    bool SameDatum(const Position &a, const Position &b);
    // The system of position (its grid, else its datum) as ESRI WKT.
    std::string EsriWkt(const Position &position);
    bool SameGrid(const Position &a, const Position &b);
}
