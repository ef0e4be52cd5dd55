// Stand-in for the native library GpsLibCE: Position, a point on a datum and grid with its
// distance, bearing and move on the great circle or the grid.
#include "position.h"

#include <cmath>
#include <cstdio>

using namespace gpslib;

namespace
{
    const double EARTH_RADIUS = 6371000.0;  // metres, of the sphere the great circle runs on
    const double FEET = 0.3048;             // metres in a foot
    const double PI = 3.14159265358979323846;

    const int GREAT_CIRCLE = 1;
    const int GREAT_CIRCLE_RADIANS = 2;
    const int PYTHAGORAS = 3;

    double Radians(double degrees) { return degrees * PI / 180.0; }
    double Degrees(double radians) { return radians * 180.0 / PI; }

    // Splits |value| degrees into whole degrees, whole minutes and seconds, rounded to a millionth
    // of a second so that 16.6 gives 16 36 0 and not 16 35 59.999.
    void Dms(double value, int16_t &degrees, int16_t &minutes, double &seconds)
    {
        double total = std::round(std::fabs(value) * 3600.0 * 1e6) / 1e6;
        degrees = static_cast<int16_t>(std::floor(total / 3600.0));
        total -= degrees * 3600.0;
        minutes = static_cast<int16_t>(std::floor(total / 60.0));
        seconds = total - minutes * 60.0;
    }

    std::string Hemisphere(double value, bool latitude)
    {
        if (latitude)
            return value < 0 ? "S" : "N";
        return value < 0 ? "W" : "E";
    }

    // The formats of LatitudeString/LongitudeString (in the README): 0 decimal degrees, 1 degrees
    // and decimal minutes, 2 degrees, minutes and seconds.
    std::string Format(double value, bool latitude, int16_t format)
    {
        char text[64];
        std::string hemisphere = Hemisphere(value, latitude);
        double magnitude = std::fabs(value);
        if (format == 0)
        {
            std::snprintf(text, sizeof(text), "%s %.7f\u00B0", hemisphere.c_str(), magnitude);
        }
        else if (format == 1)
        {
            long long units = std::llround(magnitude * 60.0 * 1e4);  // ten-thousandths of a minute
            std::snprintf(text, sizeof(text), "%s %lld\u00B0%07.4f'", hemisphere.c_str(),
                          units / 600000, (units % 600000) / 1e4);
        }
        else if (format == 2)
        {
            long long units = std::llround(magnitude * 3600.0 * 100.0);  // hundredths of a second
            std::snprintf(text, sizeof(text), "%s %lld\u00B0%02lld'%05.2f\"", hemisphere.c_str(),
                          units / 360000, (units / 6000) % 60, (units % 6000) / 100.0);
        }
        else
        {
            throw Failure{ERR_ARGUMENT, "unknown string format " + std::to_string(format)};
        }
        return text;
    }

    double FromDms(double degrees, double minutes, double seconds, const char16_t *hemisphere, bool latitude)
    {
        std::string h = FromUtf16(hemisphere);
        double sign;
        if (h == (latitude ? "N" : "E"))
            sign = 1;
        else if (h == (latitude ? "S" : "W"))
            sign = -1;
        else
            throw Failure{ERR_ARGUMENT, "bad hemisphere '" + h + "'"};
        if (degrees < 0 || minutes < 0 || seconds < 0)
            throw Failure{ERR_ARGUMENT, "negative degrees, minutes or seconds"};
        return sign * (degrees + minutes / 60.0 + seconds / 3600.0);
    }

    // The other position's point in this one's datum.
    Position Other(const Position &position, int other)
    {
        Position second = *Get<Position>(other);
        ToDatum(second, position.datum, position.customDatum, second.latitude, second.longitude);
        return second;
    }

    // Easting and northing differences from a to b, both on a's grid (Pythagoras).
    void GridDifference(const Position &a, int other, double &dEasting, double &dNorthing)
    {
        Position b = *Get<Position>(other);
        if (a.grid == GRID_NO_GRID || b.grid == GRID_NO_GRID)
            throw Failure{ERR_UNSUPPORTED, "Pythagoras needs both positions on a grid"};
        ToDatum(b, a.datum, a.customDatum, b.latitude, b.longitude);
        b.datum = a.datum;
        b.customDatum = a.customDatum;
        b.grid = a.grid;
        b.zone = static_cast<int16_t>(Zone(a));
        b.customGrid = a.customGrid;
        double e1, n1, e2, n2;
        ToGrid(a, e1, n1);
        ToGrid(b, e2, n2);
        dEasting = e2 - e1;
        dNorthing = n2 - n1;
    }

    // Central angle and initial bearing (radians) from a to b on the sphere.
    void GreatCircle(const Position &a, const Position &b, double &angle, double &bearing)
    {
        double phi1 = Radians(a.latitude), phi2 = Radians(b.latitude);
        double dLambda = Radians(b.longitude - a.longitude);
        double h = std::pow(std::sin((phi2 - phi1) / 2), 2) + std::cos(phi1) * std::cos(phi2) * std::pow(std::sin(dLambda / 2), 2);
        angle = 2 * std::asin(std::sqrt(std::fmin(1.0, h)));
        bearing = std::atan2(std::sin(dLambda) * std::cos(phi2),
                             std::cos(phi1) * std::sin(phi2) - std::sin(phi1) * std::cos(phi2) * std::cos(dLambda));
        bearing = std::fmod(bearing + 2 * PI, 2 * PI);
    }

    void CheckMethod(int method)
    {
        if (method != GREAT_CIRCLE && method != GREAT_CIRCLE_RADIANS && method != PYTHAGORAS)
            throw Failure{ERR_ARGUMENT, "unknown distance method " + std::to_string(method)};
    }

    // Distance and bearing from position to the other one, in the method's units.
    void Measure(const Position &position, int other, int method, double &distance, double &bearing)
    {
        CheckMethod(method);
        if (method == PYTHAGORAS)
        {
            double dEasting, dNorthing;
            GridDifference(position, other, dEasting, dNorthing);
            distance = std::hypot(dEasting, dNorthing);
            bearing = std::fmod(Degrees(std::atan2(dEasting, dNorthing)) + 360.0, 360.0);
            return;
        }
        double angle, radians;
        GreatCircle(position, Other(position, other), angle, radians);
        distance = method == GREAT_CIRCLE ? angle * EARTH_RADIUS : angle;
        bearing = method == GREAT_CIRCLE ? Degrees(radians) : radians;
    }
}

namespace gpslib
{
    void SetLatitude(Position &position, double degrees)
    {
        if (!(std::fabs(degrees) <= 90.0))
            throw Failure{ERR_ARGUMENT, "latitude out of range"};
        position.latitude = degrees;
    }

    void SetLongitude(Position &position, double degrees)
    {
        if (!(std::fabs(degrees) <= 180.0))
            throw Failure{ERR_ARGUMENT, "longitude out of range"};
        position.longitude = degrees;
    }
}

GPS_API int Position_New() { return New<Position>(); }
GPS_API void Position_Delete(int handle) { Delete(handle); }
GPS_API int Position_GetErrHandle(int handle) { return handle; }

GPS_API int Position_Copy(int handle)
{
    return Call<Position>(handle, 0, [](Position &p) {
        std::shared_ptr<Position> copy = std::make_shared<Position>(p);
        copy->errorNumber = ERR_NONE;
        copy->errorText.clear();
        return NewHandle(copy);
    });
}

GPS_API void Position_GetLatitudeDecDeg(int handle, double *v) { Do<Position>(handle, [&](Position &p) { *v = p.latitude; }); }
GPS_API void Position_SetLatitudeDecDeg(int handle, double *v) { Do<Position>(handle, [&](Position &p) { SetLatitude(p, *v); }); }
GPS_API void Position_GetLongitudeDecDeg(int handle, double *v) { Do<Position>(handle, [&](Position &p) { *v = p.longitude; }); }
GPS_API void Position_SetLongitudeDecDeg(int handle, double *v) { Do<Position>(handle, [&](Position &p) { SetLongitude(p, *v); }); }
GPS_API void Position_GetLatitudeRads(int handle, double *v) { Do<Position>(handle, [&](Position &p) { *v = Radians(p.latitude); }); }
GPS_API void Position_SetLatitudeRads(int handle, double *v) { Do<Position>(handle, [&](Position &p) { SetLatitude(p, Degrees(*v)); }); }
GPS_API void Position_GetLongitudeRads(int handle, double *v) { Do<Position>(handle, [&](Position &p) { *v = Radians(p.longitude); }); }
GPS_API void Position_SetLongitudeRads(int handle, double *v) { Do<Position>(handle, [&](Position &p) { SetLongitude(p, Degrees(*v)); }); }

GPS_API int16_t Position_GetLatitudeDMS(int handle, int16_t *degrees, int16_t *minutes, double *seconds, char16_t **hemisphere)
{
    Do<Position>(handle, [&](Position &p) {
        Dms(p.latitude, *degrees, *minutes, *seconds);
        PutBstr(hemisphere, Hemisphere(p.latitude, true));
    });
    return 0;
}

GPS_API int16_t Position_GetLongitudeDMS(int handle, int16_t *degrees, int16_t *minutes, double *seconds, char16_t **hemisphere)
{
    Do<Position>(handle, [&](Position &p) {
        Dms(p.longitude, *degrees, *minutes, *seconds);
        PutBstr(hemisphere, Hemisphere(p.longitude, false));
    });
    return 0;
}

GPS_API int16_t Position_SetLatitudeDMS(int handle, double *degrees, double *minutes, double *seconds, const char16_t *hemisphere)
{
    Do<Position>(handle, [&](Position &p) { SetLatitude(p, FromDms(*degrees, *minutes, *seconds, hemisphere, true)); });
    return 0;
}

GPS_API int16_t Position_SetLongitudeDMS(int handle, double *degrees, double *minutes, double *seconds, const char16_t *hemisphere)
{
    Do<Position>(handle, [&](Position &p) { SetLongitude(p, FromDms(*degrees, *minutes, *seconds, hemisphere, false)); });
    return 0;
}

GPS_API int16_t Position_GetLatitudeString(int handle, char16_t **text, int16_t format)
{
    Do<Position>(handle, [&](Position &p) { PutBstr(text, Format(p.latitude, true, format)); });
    return 0;
}

GPS_API int16_t Position_GetLongitudeString(int handle, char16_t **text, int16_t format)
{
    Do<Position>(handle, [&](Position &p) { PutBstr(text, Format(p.longitude, false, format)); });
    return 0;
}

// Altitude format: 0 metres, 1 feet.
GPS_API void Position_GetAltitude(int handle, int16_t format, double *v)
{
    Do<Position>(handle, [&](Position &p) {
        if (format == 0)
            *v = p.altitude;
        else if (format == 1)
            *v = p.altitude / FEET;
        else
            throw Failure{ERR_ARGUMENT, "unknown altitude format " + std::to_string(format)};
    });
}

GPS_API void Position_SetAltitude(int handle, double *altitude, int16_t format)
{
    Do<Position>(handle, [&](Position &p) {
        if (format == 0)
            p.altitude = *altitude;
        else if (format == 1)
            p.altitude = *altitude * FEET;
        else
            throw Failure{ERR_ARGUMENT, "unknown altitude format " + std::to_string(format)};
    });
}

GPS_API int16_t Position_GetDatum(int handle)
{
    return Call<Position>(handle, int16_t(0), [](Position &p) { return p.datum; });
}

// Setting the datum converts the point into it.
GPS_API void Position_SetDatum(int handle, int16_t datum)
{
    Do<Position>(handle, [&](Position &p) {
        ToDatum(p, datum, p.customDatum, p.latitude, p.longitude);
        p.datum = datum;
    });
}

// Setting the grid does not move the point.
GPS_API int16_t Position_GetGrid(int handle)
{
    return Call<Position>(handle, int16_t(0), [](Position &p) { return p.grid; });
}

GPS_API void Position_SetGrid(int handle, int16_t grid)
{
    Do<Position>(handle, [&](Position &p) {
        CheckGrid(grid);
        p.grid = grid;
    });
}

GPS_API void Position_GetZone(int handle, char16_t **text)
{
    Do<Position>(handle, [&](Position &p) {
        int zone = Zone(p);
        PutBstr(text, zone == 0 ? "" : std::to_string(zone));
    });
}

GPS_API void Position_SetZone(int handle, int16_t zone)
{
    Do<Position>(handle, [&](Position &p) {
        if (zone < 0 || zone > 60)
            throw Failure{ERR_ARGUMENT, "zone " + std::to_string(zone)};
        p.zone = zone;
    });
}

GPS_API void Position_GetNorthing(int handle, double *v)
{
    Do<Position>(handle, [&](Position &p) { double easting; ToGrid(p, easting, *v); });
}

GPS_API void Position_SetNorthing(int handle, double *v)
{
    Do<Position>(handle, [&](Position &p) {
        double easting, northing;
        ToGrid(p, easting, northing);
        FromGrid(p, easting, *v);
    });
}

GPS_API void Position_GetEasting(int handle, double *v)
{
    Do<Position>(handle, [&](Position &p) { double northing; ToGrid(p, *v, northing); });
}

GPS_API void Position_SetEasting(int handle, double *v)
{
    Do<Position>(handle, [&](Position &p) {
        double easting, northing;
        ToGrid(p, easting, northing);
        FromGrid(p, *v, northing);
    });
}

// The custom datum and grid belong to the position: the handles returned name the same objects.
GPS_API int Position_GetCustomDatum(int handle)
{
    return Call<Position>(handle, 0, [](Position &p) { return p.customDatum ? NewHandle(p.customDatum) : 0; });
}

GPS_API void Position_SetCustomDatum(int handle, int datum)
{
    Do<Position>(handle, [&](Position &p) { p.customDatum = datum == 0 ? nullptr : Get<CustomDatum>(datum); });
}

GPS_API int Position_GetCustomGrid(int handle)
{
    return Call<Position>(handle, 0, [](Position &p) { return p.customGrid ? NewHandle(p.customGrid) : 0; });
}

GPS_API void Position_SetCustomGrid(int handle, int grid)
{
    Do<Position>(handle, [&](Position &p) { p.customGrid = grid == 0 ? nullptr : Get<CustomGrid>(grid); });
}

GPS_API void Position_MakeSameDatum(int handle, int other)
{
    Do<Position>(handle, [&](Position &p) {
        std::shared_ptr<Position> second = Get<Position>(other);
        ToDatum(p, second->datum, second->customDatum, p.latitude, p.longitude);
        p.datum = second->datum;
        p.customDatum = second->customDatum;
    });
}

GPS_API void Position_MakeSameGrid(int handle, int other)
{
    Do<Position>(handle, [&](Position &p) {
        std::shared_ptr<Position> second = Get<Position>(other);
        p.grid = second->grid;
        p.zone = static_cast<int16_t>(Zone(*second));
        p.customGrid = second->customGrid;
    });
}

GPS_API int Position_IsSameDatum(int handle, int other)
{
    return Call<Position>(handle, 0, [&](Position &p) { return SameDatum(p, *Get<Position>(other)) ? 1 : 0; });
}

GPS_API int Position_IsSameGrid(int handle, int other)
{
    return Call<Position>(handle, 0, [&](Position &p) { return SameGrid(p, *Get<Position>(other)) ? 1 : 0; });
}

// Method 1: metres on the great circle; 2: the central angle in radians; 3: metres on the grid.
GPS_API void Position_Distance(int handle, int other, int method, double *v)
{
    Do<Position>(handle, [&](Position &p) { double bearing; Measure(p, other, method, *v, bearing); });
}

// Method 1: degrees clockwise from north; 2: the same in radians; 3: degrees from grid north.
GPS_API void Position_Bearing(int handle, int other, int method, double *v)
{
    Do<Position>(handle, [&](Position &p) { double distance; Measure(p, other, method, distance, *v); });
}

GPS_API void Position_Move(int handle, double *distance, double *bearing, int method)
{
    Do<Position>(handle, [&](Position &p) {
        CheckMethod(method);
        if (method == PYTHAGORAS)
        {
            double easting, northing;
            ToGrid(p, easting, northing);
            FromGrid(p, easting + *distance * std::sin(Radians(*bearing)), northing + *distance * std::cos(Radians(*bearing)));
            return;
        }
        double angle = method == GREAT_CIRCLE ? *distance / EARTH_RADIUS : *distance;
        double theta = method == GREAT_CIRCLE ? Radians(*bearing) : *bearing;
        double phi1 = Radians(p.latitude), lambda1 = Radians(p.longitude);
        double phi2 = std::asin(std::sin(phi1) * std::cos(angle) + std::cos(phi1) * std::sin(angle) * std::cos(theta));
        double lambda2 = lambda1 + std::atan2(std::sin(theta) * std::sin(angle) * std::cos(phi1),
                                              std::cos(angle) - std::sin(phi1) * std::sin(phi2));
        double longitude = std::fmod(Degrees(lambda2) + 540.0, 360.0) - 180.0;
        p.latitude = Degrees(phi2);
        p.longitude = longitude;
    });
}
