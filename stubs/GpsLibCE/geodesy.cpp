// Stand-in for the native library GpsLibCE: datums and grids. Each Datum and Grid member maps to
// an EPSG code or is built from its datum and a projection; PROJ does the conversions.
#include "position.h"

#include <cmath>
#include <cstdio>
#include <proj.h>
#include <proj_experimental.h>

using namespace gpslib;

namespace
{
    // Geographic CRS of each Datum member (0: none, CUSTOM_DATUM: the position's CustomDatum).
    const int DATUM_EPSG[] = {
        0, 4326, 4258, 4277, 4150, 4124, 4299, 4123, 4181, 4322, 4203, 4283, 4312, 4272, 4167,
        4275, 4313, 4230, 4314, 4269, 4267, 4267, 4267, 4267, 4289, 4265, 4273, 4230, 0, 4156};

    enum GridKind { UNSUPPORTED, FIXED, UTM, GAUSS_KRUGER_3, CUSTOM };

    struct GridDefinition
    {
        GridKind kind;
        int code;       // FIXED: the projected CRS's EPSG code
        int16_t datum;  // UTM, GAUSS_KRUGER_3: the datum the zones are on
        bool south;     // UTM: the southern hemisphere's false northing
    };

    // Indexed by Grid member. The members PROJ can't express are listed in the README.
    const GridDefinition GRIDS[] = {
        {UNSUPPORTED, 0, 0, false},   // NO_GRID
        {UTM, 0, 1, false},           // UTM_NORTH
        {UTM, 0, 1, true},            // UTM_SOUTH
        {FIXED, 27700, 0, false},     // BRITISH_GRID
        {FIXED, 29902, 0, false},     // IRISH_GRID
        {FIXED, 2157, 0, false},      // IRISH_GRID_ITM
        {FIXED, 3021, 0, false},      // SWEDISH_GRID
        {FIXED, 21781, 0, false},     // SWISS_GRID
        {FIXED, 2056, 0, false},      // SWISS_GRID_LV95
        {FIXED, 2391, 0, false},      // FINNISH_GRID_ZONE_1
        {FIXED, 2392, 0, false},      // FINNISH_GRID_ZONE_2
        {FIXED, 2393, 0, false},      // FINNISH_GRID_ZONE_3
        {FIXED, 2394, 0, false},      // FINNISH_GRID_ZONE_4
        {UTM, 0, 2, false},           // UTM_ETRS_89
        {FIXED, 2169, 0, false},      // LUXEMBOURG_GRID
        {UTM, 0, 10, true},           // UTM_AMG_84
        {UTM, 0, 11, true},           // UTM_MGA_94
        {FIXED, 31257, 0, false},     // AUSTRIAN_GRID_M28
        {FIXED, 31258, 0, false},     // AUSTRIAN_GRID_M31
        {FIXED, 31259, 0, false},     // AUSTRIAN_GRID_M34
        {FIXED, 2193, 0, false},      // NZTM
        {FIXED, 27200, 0, false},     // NZMG
        {FIXED, 31370, 0, false},     // BELGIUM_GRID
        {FIXED, 27561, 0, false},     // FRENCH_GRID_ZONE_1
        {FIXED, 27562, 0, false},     // FRENCH_GRID_ZONE_2
        {FIXED, 27563, 0, false},     // FRENCH_GRID_ZONE_3
        {FIXED, 27564, 0, false},     // FRENCH_GRID_ZONE_4
        {FIXED, 2154, 0, false},      // FRENCH_GRID_RGF_93
        {UTM, 0, 17, false},          // UTM_ED_50
        {GAUSS_KRUGER_3, 0, 18, false},  // DHDN
        {UNSUPPORTED, 0, 0, false},   // SPCS_27
        {UNSUPPORTED, 0, 0, false},   // SPCS_83
        {UTM, 0, 22, false},          // UTM_NAD_27
        {UTM, 0, 19, false},          // UTM_NAD_83
        {FIXED, 28992, 0, false},     // DUTCH_GRID
        {FIXED, 3003, 0, false},      // ITALIAN_GRID_ZONE_1
        {FIXED, 3004, 0, false},      // ITALIAN_GRID_ZONE_2
        {FIXED, 27391, 0, false},     // NORWEGIAN_GRID_ZONE_1
        {FIXED, 27392, 0, false},     // NORWEGIAN_GRID_ZONE_2
        {FIXED, 27393, 0, false},     // NORWEGIAN_GRID_ZONE_3
        {FIXED, 27394, 0, false},     // NORWEGIAN_GRID_ZONE_4
        {FIXED, 27395, 0, false},     // NORWEGIAN_GRID_ZONE_5
        {FIXED, 27396, 0, false},     // NORWEGIAN_GRID_ZONE_6
        {FIXED, 27397, 0, false},     // NORWEGIAN_GRID_ZONE_7
        {FIXED, 27398, 0, false},     // NORWEGIAN_GRID_ZONE_8
        {FIXED, 27572, 0, false},     // FRENCH_GRID_ZONE_2_ETENDU
        {UNSUPPORTED, 0, 0, false},   // FRENCH_GRID_GRAND_CHAMP
        {UTM, 0, 27, false},          // UTM_ED_50_DENMARK
        {UNSUPPORTED, 0, 0, false},   // SYSTEM_34
        {UNSUPPORTED, 0, 0, false},   // SYSTEM_45
        {UNSUPPORTED, 0, 0, false},   // SWEDEN_LINKOPING
        {FIXED, 3020, 0, false},      // SWEDISH_GRID_5gonV
        {CUSTOM, 0, 0, false},        // CUSTOM_GRID
        {FIXED, 5514, 0, false},      // JTSK_GRID
    };

    const int GRID_COUNT = sizeof(GRIDS) / sizeof(GRIDS[0]);
    const int DATUM_COUNT = sizeof(DATUM_EPSG) / sizeof(DATUM_EPSG[0]);

    // Algorithm members.
    enum { GAUSS = 1, OBLIQUE_MERCATOR = 2, TRANSVERSE_MERCATOR = 3, NZMG_ALGORITHM = 4, LAMBERT_2SP = 5,
           LAMBERT_1SP = 7, STEREOGRAPHIC = 8, JTSK_PROJECTION = 12 };

    PJ_CONTEXT *Context()
    {
        static PJ_CONTEXT *context = [] {
            PJ_CONTEXT *c = proj_context_create();
            proj_log_level(c, PJ_LOG_NONE);
            return c;
        }();
        return context;
    }

    // CRSs and conversions are made once for each definition and kept.
    std::map<std::string, PJ *> &Cache()
    {
        static std::map<std::string, PJ *> cache;
        return cache;
    }

    std::string Number(double v)
    {
        char text[40];
        std::snprintf(text, sizeof(text), "%.17g", v);
        return text;
    }

    // A geographic CRS definition that proj_create reads: "EPSG:n", or a PROJ string for a
    // custom datum.
    std::string DatumDefinition(int16_t datum, const std::shared_ptr<CustomDatum> &custom)
    {
        CheckDatum(datum);
        if (datum != DATUM_CUSTOM)
            return "EPSG:" + std::to_string(DATUM_EPSG[datum]);
        if (!custom)
            throw Failure{ERR_ARGUMENT, "no custom datum"};
        if (!custom->Transformable())
            throw Failure{ERR_ARGUMENT, "the custom datum is not transformable"};
        const CustomDatum &d = *custom;
        return "+proj=longlat +a=" + Number(d.semiMajorAxis) + " +es=" + Number(d.e2) + " +towgs84=" +
               Number(d.deltaX) + "," + Number(d.deltaY) + "," + Number(d.deltaZ) + "," + Number(d.rotX) + "," +
               Number(d.rotY) + "," + Number(d.rotZ) + "," + Number(d.scale) + " +no_defs +type=crs";
    }

    PJ *Crs(const std::string &definition)
    {
        PJ *&crs = Cache()[definition];
        if (crs == nullptr)
            crs = proj_create(Context(), definition.c_str());
        if (crs == nullptr)
            throw Failure{ERR_UNSUPPORTED, "PROJ cannot make " + definition};
        return crs;
    }

    // A projected CRS of the geographic CRS base (a bound CRS stays bound to its shift to WGS 84).
    PJ *Project(PJ *base, PJ *conversion, const std::string &name)
    {
        PJ_CONTEXT *c = Context();
        PJ *cs = proj_create_cartesian_2D_cs(c, PJ_CART2D_EASTING_NORTHING, nullptr, 0);
        PJ *result;
        if (proj_get_type(base) == PJ_TYPE_BOUND_CRS)
        {
            PJ *source = proj_get_source_crs(c, base);
            PJ *hub = proj_get_target_crs(c, base);
            PJ *shift = proj_crs_get_coordoperation(c, base);
            PJ *projected = proj_create_projected_crs(c, name.c_str(), source, conversion, cs);
            result = proj_crs_create_bound_crs(c, projected, hub, shift);
            proj_destroy(source);
            proj_destroy(hub);
            proj_destroy(shift);
            proj_destroy(projected);
        }
        else
        {
            result = proj_create_projected_crs(c, name.c_str(), base, conversion, cs);
        }
        proj_destroy(cs);
        proj_destroy(conversion);
        if (result == nullptr)
            throw Failure{ERR_UNSUPPORTED, "PROJ cannot make the grid"};
        return result;
    }

    PJ *CustomConversion(const CustomGrid &g)
    {
        PJ_CONTEXT *c = Context();
        double lat = g.latitudeOfOrigin, lon = g.longitudeOfOrigin;
        const char *deg = "degree", *m = "metre";
        const double toRad = 0.0174532925199433;
        switch (g.algorithm)
        {
        case GAUSS:
        case TRANSVERSE_MERCATOR:
            return proj_create_conversion_transverse_mercator(c, lat, lon, g.scale, g.falseEasting, g.falseNorthing, deg, toRad, m, 1);
        case OBLIQUE_MERCATOR:
            // CustomGrid has no azimuth: the central line's azimuth and the grid angle are 90
            // degrees, as in the Swiss grid.
            return proj_create_conversion_hotine_oblique_mercator_variant_b(c, lat, lon, 90, 90, g.scale, g.falseEasting, g.falseNorthing, deg, toRad, m, 1);
        case NZMG_ALGORITHM:
            return proj_create_conversion_new_zealand_mapping_grid(c, lat, lon, g.falseEasting, g.falseNorthing, deg, toRad, m, 1);
        case LAMBERT_2SP:
            return proj_create_conversion_lambert_conic_conformal_2sp(c, lat, lon, g.latitudeSP1, g.latitudeSP2, g.falseEasting, g.falseNorthing, deg, toRad, m, 1);
        case LAMBERT_1SP:
            return proj_create_conversion_lambert_conic_conformal_1sp(c, lat, lon, g.scale, g.falseEasting, g.falseNorthing, deg, toRad, m, 1);
        case STEREOGRAPHIC:
            return proj_create_conversion_oblique_stereographic(c, lat, lon, g.scale, g.falseEasting, g.falseNorthing, deg, toRad, m, 1);
        case JTSK_PROJECTION:
            // The cone axis' colatitude and the pseudo standard parallel of the Krovak projection.
            return proj_create_conversion_krovak(c, lat, lon, 30.28813972222222, 78.5, g.scale, g.falseEasting, g.falseNorthing, deg, toRad, m, 1);
        default:
            throw Failure{ERR_UNSUPPORTED, "algorithm " + std::to_string(g.algorithm)};
        }
    }

    // The grid's projected CRS, made or taken from the cache.
    PJ *GridCrs(const Position &p)
    {
        CheckGrid(p.grid);
        const GridDefinition &grid = GRIDS[p.grid];
        if (grid.kind == FIXED)
            return Crs("EPSG:" + std::to_string(grid.code));

        std::string key;
        std::string base;
        if (grid.kind == CUSTOM)
        {
            if (!p.customGrid)
                throw Failure{ERR_ARGUMENT, "no custom grid"};
            const CustomGrid &g = *p.customGrid;
            base = DatumDefinition(g.datum, g.customDatum);
            key = "custom " + std::to_string(g.algorithm);
            for (double v : {g.falseEasting, g.falseNorthing, g.longitudeOfOrigin, g.latitudeOfOrigin, g.scale, g.latitudeSP1, g.latitudeSP2})
                key += " " + Number(v);
        }
        else
        {
            base = DatumDefinition(grid.datum, nullptr);
            key = "zone " + std::to_string(p.grid) + " " + std::to_string(Zone(p));
        }
        key += " on " + base;

        PJ *&crs = Cache()[key];
        if (crs == nullptr)
        {
            int zone = Zone(p);
            PJ *geographic = Crs(base);
            // Named as EPSG names such grids, so that their ESRI names are found.
            std::string name = proj_get_name(geographic);
            PJ *conversion;
            if (grid.kind == CUSTOM)
            {
                conversion = CustomConversion(*p.customGrid);
                name += " / custom grid";
            }
            else if (grid.kind == UTM)
            {
                conversion = proj_create_conversion_utm(Context(), zone, grid.south ? 0 : 1);
                name += " / UTM zone " + std::to_string(zone) + (grid.south ? "S" : "N");
            }
            else  // 3-degree Gauss-Krueger zones
            {
                conversion = proj_create_conversion_transverse_mercator(Context(), 0, 3.0 * zone, 1, zone * 1000000.0 + 500000, 0, "degree", 0.0174532925199433, "metre", 1);
                name += " / 3-degree Gauss-Kruger zone " + std::to_string(zone);
            }
            crs = Project(geographic, conversion, name);
        }
        return crs;
    }

    // The conversion from one CRS to another, in longitude/latitude and easting/northing order.
    PJ *Conversion(PJ *from, PJ *to)
    {
        char key[64];
        std::snprintf(key, sizeof(key), "%p > %p", static_cast<void *>(from), static_cast<void *>(to));
        PJ *&conversion = Cache()[key];
        if (conversion == nullptr)
        {
            PJ *raw = proj_create_crs_to_crs_from_pj(Context(), from, to, nullptr, nullptr);
            if (raw == nullptr)
                throw Failure{ERR_UNSUPPORTED, "PROJ cannot convert between these systems"};
            conversion = proj_normalize_for_visualization(Context(), raw);
            proj_destroy(raw);
        }
        return conversion;
    }

    void Convert(PJ *from, PJ *to, double &x, double &y, PJ_DIRECTION direction = PJ_FWD)
    {
        PJ_COORD c = proj_coord(x, y, 0, 0);
        c = proj_trans(Conversion(from, to), direction, c);
        if (!std::isfinite(c.xy.x) || !std::isfinite(c.xy.y) || c.xy.x == HUGE_VAL)
            throw Failure{ERR_ARGUMENT, "the point cannot be converted"};
        x = c.xy.x;
        y = c.xy.y;
    }

    PJ *PositionDatum(const Position &p)
    {
        return Crs(DatumDefinition(p.datum, p.customDatum));
    }

    bool SameCustomDatum(const std::shared_ptr<CustomDatum> &a, const std::shared_ptr<CustomDatum> &b)
    {
        if (!a || !b)
            return a == b;
        return a->semiMajorAxis == b->semiMajorAxis && a->e2 == b->e2 && a->deltaX == b->deltaX &&
               a->deltaY == b->deltaY && a->deltaZ == b->deltaZ && a->rotX == b->rotX && a->rotY == b->rotY &&
               a->rotZ == b->rotZ && a->scale == b->scale;
    }
}

namespace gpslib
{
    void CheckDatum(int16_t datum)
    {
        if (datum <= 0 || datum >= DATUM_COUNT)
            throw Failure{ERR_ARGUMENT, "unknown datum " + std::to_string(datum)};
    }

    void CheckGrid(int16_t grid)
    {
        if (grid < 0 || grid >= GRID_COUNT)
            throw Failure{ERR_ARGUMENT, "unknown grid " + std::to_string(grid)};
        if (grid != GRID_NO_GRID && GRIDS[grid].kind == UNSUPPORTED)
            throw Failure{ERR_UNSUPPORTED, "grid " + std::to_string(grid) + " is not supported"};
    }

    void ToDatum(const Position &p, int16_t datum, const std::shared_ptr<CustomDatum> &custom, double &latitude, double &longitude)
    {
        PJ *from = PositionDatum(p);
        PJ *to = Crs(DatumDefinition(datum, custom));
        longitude = p.longitude;
        latitude = p.latitude;
        if (from != to)
            Convert(from, to, longitude, latitude);
    }

    void ToGrid(const Position &p, double &easting, double &northing)
    {
        if (p.grid == GRID_NO_GRID)
            throw Failure{ERR_UNSUPPORTED, "the position has no grid"};
        easting = p.longitude;
        northing = p.latitude;
        Convert(PositionDatum(p), GridCrs(p), easting, northing);
    }

    void FromGrid(Position &p, double easting, double northing)
    {
        if (p.grid == GRID_NO_GRID)
            throw Failure{ERR_UNSUPPORTED, "the position has no grid"};
        Convert(PositionDatum(p), GridCrs(p), easting, northing, PJ_INV);
        SetLatitude(p, northing);
        SetLongitude(p, easting);
    }

    int Zone(const Position &p)
    {
        GridKind kind = (p.grid >= 0 && p.grid < GRID_COUNT) ? GRIDS[p.grid].kind : UNSUPPORTED;
        if (kind != UTM && kind != GAUSS_KRUGER_3)
            return 0;
        if (p.zone != 0)
            return p.zone;
        if (kind == UTM)
            return std::min(60, static_cast<int>(std::floor((p.longitude + 180.0) / 6.0)) + 1);
        return static_cast<int>(std::floor((p.longitude + 1.5) / 3.0));
    }

    std::string EsriWkt(const Position &p)
    {
        PJ *crs = p.grid == GRID_NO_GRID ? PositionDatum(p) : GridCrs(p);
        const char *wkt = proj_as_wkt(Context(), crs, PJ_WKT1_ESRI, nullptr);
        if (wkt == nullptr)
            throw Failure{ERR_UNSUPPORTED, "the system has no ESRI WKT"};
        return wkt;
    }

    bool SameDatum(const Position &a, const Position &b)
    {
        return a.datum == b.datum && (a.datum != DATUM_CUSTOM || SameCustomDatum(a.customDatum, b.customDatum));
    }

    bool SameGrid(const Position &a, const Position &b)
    {
        if (a.grid != b.grid || Zone(a) != Zone(b))
            return false;
        if (a.grid != GRID_CUSTOM || !a.customGrid || !b.customGrid)
            return a.grid != GRID_CUSTOM || a.customGrid == b.customGrid;
        const CustomGrid &g = *a.customGrid, &h = *b.customGrid;
        return g.algorithm == h.algorithm && g.falseEasting == h.falseEasting && g.falseNorthing == h.falseNorthing &&
               g.longitudeOfOrigin == h.longitudeOfOrigin && g.latitudeOfOrigin == h.latitudeOfOrigin &&
               g.scale == h.scale && g.latitudeSP1 == h.latitudeSP1 && g.latitudeSP2 == h.latitudeSP2 &&
               g.datum == h.datum && SameCustomDatum(g.customDatum, h.customDatum);
    }
}
