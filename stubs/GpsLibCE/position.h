// Stand-in for the native library GpsLibCE: a point on a datum (GpsToolsNET.Position).
#pragma once

#include "common.h"

namespace gpslib
{
    const int16_t DATUM_WGS_84 = 1;
    const int16_t GRID_NO_GRID = 0;

    struct Position : Object
    {
        double latitude = 0;   // degrees in the position's datum, north positive
        double longitude = 0;  // degrees in the position's datum, east positive
        double altitude = 0;   // metres
        int16_t datum = DATUM_WGS_84;
        int16_t grid = GRID_NO_GRID;
    };

    // Checks and sets a latitude or longitude in degrees (range errors are -1).
    void SetLatitude(Position &position, double degrees);
    void SetLongitude(Position &position, double degrees);
}
