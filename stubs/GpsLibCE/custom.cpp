// Stand-in for the native library GpsLibCE: CustomDatum and CustomGrid, the datum and grid a
// Position (or a CustomGrid) is given when no Datum or Grid member fits.
#include "position.h"

using namespace gpslib;

#define CUSTOM_PROPERTY(Type, Name, field)                                                              \
    GPS_API void Type##_Get##Name(int handle, double *v) { Do<Type>(handle, [&](Type &o) { *v = o.field; }); } \
    GPS_API void Type##_Set##Name(int handle, double *v) { Do<Type>(handle, [&](Type &o) { o.field = *v; }); }

GPS_API int CustomDatum_New() { return New<CustomDatum>(); }
GPS_API void CustomDatum_Delete(int handle) { Delete(handle); }
GPS_API int CustomDatum_GetErrHandle(int handle) { return handle; }
CUSTOM_PROPERTY(CustomDatum, SemiMajorAxis, semiMajorAxis)
CUSTOM_PROPERTY(CustomDatum, E2, e2)
CUSTOM_PROPERTY(CustomDatum, DeltaX, deltaX)
CUSTOM_PROPERTY(CustomDatum, DeltaY, deltaY)
CUSTOM_PROPERTY(CustomDatum, DeltaZ, deltaZ)
CUSTOM_PROPERTY(CustomDatum, RotX, rotX)
CUSTOM_PROPERTY(CustomDatum, RotY, rotY)
CUSTOM_PROPERTY(CustomDatum, RotZ, rotZ)
CUSTOM_PROPERTY(CustomDatum, ScaleFactor, scale)

GPS_API int CustomDatum_GetTransformable(int handle)
{
    return Call<CustomDatum>(handle, 0, [](CustomDatum &d) { return d.Transformable() ? 1 : 0; });
}

GPS_API int CustomGrid_New() { return New<CustomGrid>(); }
GPS_API void CustomGrid_Delete(int handle) { Delete(handle); }
GPS_API int CustomGrid_GetErrHandle(int handle) { return handle; }
CUSTOM_PROPERTY(CustomGrid, FalseEasting, falseEasting)
CUSTOM_PROPERTY(CustomGrid, FalseNorthing, falseNorthing)
CUSTOM_PROPERTY(CustomGrid, LongitudeOfOrigin, longitudeOfOrigin)
CUSTOM_PROPERTY(CustomGrid, LatitudeOfOrigin, latitudeOfOrigin)
CUSTOM_PROPERTY(CustomGrid, ScaleFactor, scale)
CUSTOM_PROPERTY(CustomGrid, LatitudeSP1, latitudeSP1)
CUSTOM_PROPERTY(CustomGrid, LatitudeSP2, latitudeSP2)

GPS_API int16_t CustomGrid_GetDatum(int handle)
{
    return Call<CustomGrid>(handle, int16_t(0), [](CustomGrid &g) { return g.datum; });
}

GPS_API void CustomGrid_SetDatum(int handle, int16_t datum)
{
    Do<CustomGrid>(handle, [&](CustomGrid &g) {
        CheckDatum(datum);
        g.datum = datum;
    });
}

// The grid's custom datum (used when its Datum is CUSTOM_DATUM): the handle names the same object.
GPS_API int CustomGrid_GetCustomDatum(int handle)
{
    return Call<CustomGrid>(handle, 0, [](CustomGrid &g) { return g.customDatum ? NewHandle(g.customDatum) : 0; });
}

GPS_API void CustomGrid_SetCustomDatum(int handle, int datum)
{
    Do<CustomGrid>(handle, [&](CustomGrid &g) { g.customDatum = datum == 0 ? nullptr : Get<CustomDatum>(datum); });
}

GPS_API int CustomGrid_GetAlgorithm(int handle)
{
    return Call<CustomGrid>(handle, 0, [](CustomGrid &g) { return g.algorithm; });
}

// Any Algorithm member is kept; those PROJ can't express are refused when the grid is used.
GPS_API void CustomGrid_SetAlgorithm(int handle, int algorithm)
{
    Do<CustomGrid>(handle, [&](CustomGrid &g) {
        if (algorithm < 1 || algorithm > 12 || algorithm == 6)
            throw Failure{ERR_ARGUMENT, "unknown algorithm " + std::to_string(algorithm)};
        g.algorithm = algorithm;
    });
}
