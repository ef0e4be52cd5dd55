// Stand-in for the native library GpsLibCE: ShapeFile, shape files (.shp/.shx, and the .dbf for
// attributes) read and written with shapelib, and a cache of selected shapes.
#include "data.h"
#include "shape.h"

#include <cmath>
#include <fstream>
#include <shapefil.h>
#include <strings.h>

using namespace gpslib;

namespace
{
    enum { FILE_READ = 1, FILE_WRITE = 2, FILE_APPEND = 3 };

    struct ShapeFile : Object
    {
        std::string fileName;  // as opened
        std::string base;      // without ".shp"
        int mode = 0;
        SHPHandle shp = nullptr;
        int type = 0;
        bool readOnly = false;
        int next = 0;        // the record (or cache entry) the next Read gives
        bool ended = false;  // Read has given 0 at the end
        bool cacheInitialized = false;
        std::vector<std::shared_ptr<Shape>> cache;
        std::shared_ptr<Position> datumGridTemplate;

        ~ShapeFile() override
        {
            if (shp != nullptr)
                SHPClose(shp);
        }
    };

    bool IsPointType(int type)
    {
        return type == SHPT_POINT || type == SHPT_POINTZ || type == SHPT_POINTM;
    }

    std::shared_ptr<Shape> ToShape(const ShapeFile &file, const SHPObject &object, int record)
    {
        auto shape = std::make_shared<Shape>();
        int parts = std::max(1, object.nParts);
        for (int p = 0; p < parts && object.nVertices > 0; ++p)
        {
            int first = object.nParts > 0 ? object.panPartStart[p] : 0;
            int last = (object.nParts > 0 && p + 1 < object.nParts) ? object.panPartStart[p + 1] : object.nVertices;
            std::vector<Node> nodes;
            for (int i = first; i < last; ++i)
                nodes.push_back({object.padfX[i], object.padfY[i], object.padfZ[i], object.padfM[i]});
            shape->parts.push_back(nodes);
        }
        shape->shapeId = record;
        shape->partIndex = shape->parts.empty() ? -1 : 0;
        shape->nodeIndex = (shape->parts.empty() || shape->parts[0].empty()) ? -1 : 0;
        shape->datumGridTemplate = file.datumGridTemplate;
        return shape;
    }

    // The shape as a record of the file's type: a point type takes the first node.
    SHPObject *FromShape(const Shape &shape, int type)
    {
        std::vector<double> x, y, z, m;
        std::vector<int> starts;
        for (const std::vector<Node> &part : shape.parts)
        {
            if (part.empty())
                continue;
            starts.push_back(static_cast<int>(x.size()));
            for (const Node &n : part)
            {
                x.push_back(n.x);
                y.push_back(n.y);
                z.push_back(n.z);
                m.push_back(n.m);
            }
        }
        if (x.empty())
            return SHPCreateObject(SHPT_NULL, -1, 0, nullptr, nullptr, 0, nullptr, nullptr, nullptr, nullptr);
        bool single = IsPointType(type);
        bool multi = type == SHPT_MULTIPOINT || type == SHPT_MULTIPOINTZ || type == SHPT_MULTIPOINTM;
        int count = single ? 1 : static_cast<int>(x.size());
        int parts = (single || multi) ? 0 : static_cast<int>(starts.size());
        return SHPCreateObject(type, -1, parts, parts > 0 ? starts.data() : nullptr, nullptr, count,
                               x.data(), y.data(), z.data(), m.data());
    }

    void CheckOpen(const ShapeFile &f)
    {
        if (f.shp == nullptr && f.mode != FILE_WRITE)
            throw Failure{ERR_FILE, "no shape file is open"};
    }

    // A file opened for writing is made at its first Write (or Close), of the type set by then.
    SHPHandle Writable(ShapeFile &f)
    {
        if (f.readOnly)
            throw Failure{ERR_FILE, "the shape file is read-only"};
        if (f.shp == nullptr && f.mode == FILE_WRITE)
        {
            if (f.type == 0)
                throw Failure{ERR_ARGUMENT, "no shape file type is set"};
            f.shp = SHPCreate(f.base.c_str(), f.type);
            if (f.shp == nullptr)
                throw Failure{ERR_FILE, "cannot create " + f.fileName};
        }
        if (f.shp == nullptr)
            throw Failure{ERR_FILE, "no shape file is open"};
        return f.shp;
    }

    int RecordCount(const ShapeFile &f)
    {
        int count = 0;
        if (f.shp != nullptr)
            SHPGetInfo(f.shp, &count, nullptr, nullptr, nullptr);
        return count;
    }

    std::shared_ptr<Shape> Record(const ShapeFile &f, int record)
    {
        SHPObject *object = SHPReadObject(f.shp, record);
        if (object == nullptr)
            throw Failure{ERR_FILE, "cannot read record " + std::to_string(record)};
        std::shared_ptr<Shape> shape = ToShape(f, *object, record);
        SHPDestroyObject(object);
        return shape;
    }

    // Leaves out each node closer than resolution to the last node kept of its part; a part's
    // first and last nodes stay.
    void Thin(Shape &shape, double resolution)
    {
        for (std::vector<Node> &part : shape.parts)
        {
            if (part.size() < 3)
                continue;
            std::vector<Node> kept{part.front()};
            for (size_t i = 1; i + 1 < part.size(); ++i)
                if (std::hypot(part[i].x - kept.back().x, part[i].y - kept.back().y) >= resolution)
                    kept.push_back(part[i]);
            kept.push_back(part.back());
            part = kept;
        }
    }

    void Write(SHPHandle shp, Shape &shape, int type, int record)
    {
        SHPObject *object = FromShape(shape, type);
        int written = SHPWriteObject(shp, record, object);
        SHPDestroyObject(object);
        if (written < 0)
            throw Failure{ERR_FILE, "cannot write the shape"};
        shape.shapeId = written;
    }

    void Open(ShapeFile &f, const std::string &name, int mode)
    {
        if (mode != FILE_READ && mode != FILE_WRITE && mode != FILE_APPEND)
            throw Failure{ERR_ARGUMENT, "file mode " + std::to_string(mode)};
        if (f.shp != nullptr)
            SHPClose(f.shp);
        f.shp = nullptr;
        f.fileName = name;
        f.base = name;
        if (name.size() > 4 && strcasecmp(name.c_str() + name.size() - 4, ".shp") == 0)
            f.base = name.substr(0, name.size() - 4);
        f.mode = mode;
        f.readOnly = mode == FILE_READ;
        f.next = 0;
        f.ended = false;
        f.cacheInitialized = false;
        f.cache.clear();
        if (mode != FILE_WRITE)
        {
            f.shp = SHPOpen(f.base.c_str(), mode == FILE_READ ? "rb" : "rb+");
            if (f.shp == nullptr)
            {
                f.mode = 0;
                throw Failure{ERR_FILE, "cannot open " + name};
            }
            SHPGetInfo(f.shp, nullptr, &f.type, nullptr, nullptr);
        }
    }
}

GPS_API int ShapeFile_New() { return New<ShapeFile>(); }
GPS_API void ShapeFile_Delete(int handle) { Delete(handle); }
GPS_API int ShapeFile_GetErrHandle(int handle) { return handle; }

GPS_API void ShapeFile_Open(int handle, const char16_t *name, int mode)
{
    Do<ShapeFile>(handle, [&](ShapeFile &f) { Open(f, FromUtf16(name), mode); });
}

GPS_API void ShapeFile_Close(int handle)
{
    Do<ShapeFile>(handle, [](ShapeFile &f) {
        if (f.mode == FILE_WRITE && f.shp == nullptr && f.type != 0)
            Writable(f);
        if (f.shp != nullptr)
            SHPClose(f.shp);
        f.shp = nullptr;
        f.mode = 0;
    });
}

GPS_API void ShapeFile_Write(int handle, int shape)
{
    Do<ShapeFile>(handle, [&](ShapeFile &f) {
        std::shared_ptr<Shape> s = Get<Shape>(shape);
        if (f.cacheInitialized)
        {
            if (f.readOnly)
                throw Failure{ERR_FILE, "the shape file is read-only"};
            auto copy = std::make_shared<Shape>(*s);
            copy->shapeId = -1;
            f.cache.push_back(copy);
            return;
        }
        Write(Writable(f), *s, f.type, -1);
    });
}

// The next record (of the cache when it is initialized); at the end 0 once, then -21.
GPS_API int ShapeFile_Read(int handle)
{
    return Call<ShapeFile>(handle, 0, [](ShapeFile &f) {
        CheckOpen(f);
        int count = f.cacheInitialized ? static_cast<int>(f.cache.size()) : RecordCount(f);
        if (f.next >= count)
        {
            if (f.ended)
                throw Failure{ERR_END_OF_FILE, "read past the end of " + f.fileName};
            f.ended = true;
            return 0;
        }
        int index = f.next++;
        if (!f.cacheInitialized)
            return NewHandle(Record(f, index));
        auto copy = std::make_shared<Shape>(*f.cache[index]);
        copy->datumGridTemplate = f.datumGridTemplate;
        return NewHandle(copy);
    });
}

GPS_API void ShapeFile_Seek(int handle, int offset)
{
    Do<ShapeFile>(handle, [&](ShapeFile &f) {
        if (offset < 0)
            throw Failure{ERR_ARGUMENT, "offset " + std::to_string(offset)};
        f.next = offset;
        f.ended = false;
    });
}

GPS_API void ShapeFile_GetBoundingBox(int handle, double *xMin, double *xMax, double *yMin, double *yMax,
                                      double *zMin, double *zMax, double *mMin, double *mMax)
{
    Box box;
    Do<ShapeFile>(handle, [&](ShapeFile &f) {
        if (f.cacheInitialized)
        {
            std::vector<const Shape *> shapes;
            for (const std::shared_ptr<Shape> &s : f.cache)
                shapes.push_back(s.get());
            box = BoundingBox(shapes);
            return;
        }
        CheckOpen(f);
        if (f.shp == nullptr)
            return;
        double min[4], max[4];
        SHPGetInfo(f.shp, nullptr, nullptr, min, max);
        box = {min[0], max[0], min[1], max[1], min[2], max[2], min[3], max[3]};
    });
    *xMin = box.xMin; *xMax = box.xMax; *yMin = box.yMin; *yMax = box.yMax;
    *zMin = box.zMin; *zMax = box.zMax; *mMin = box.mMin; *mMax = box.mMax;
}

// The cache: the shapes whose bounding box meets the box, thinned to the resolution.
GPS_API void ShapeFile_SelectByBoundingBoxAndResolution(int handle, double *xMin, double *xMax, double *yMin,
                                                         double *yMax, double *resolution)
{
    Do<ShapeFile>(handle, [&](ShapeFile &f) {
        if (f.shp == nullptr)
            throw Failure{ERR_FILE, "no shape file is open"};
        std::vector<std::shared_ptr<Shape>> selected;
        for (int i = 0, count = RecordCount(f); i < count; ++i)
        {
            std::shared_ptr<Shape> shape = Record(f, i);
            Box box = BoundingBox({shape.get()});
            if (shape->parts.empty() || box.xMax < *xMin || box.xMin > *xMax || box.yMax < *yMin || box.yMin > *yMax)
                continue;
            if (*resolution > 0)
                Thin(*shape, *resolution);
            selected.push_back(shape);
        }
        f.cache = selected;
        f.cacheInitialized = true;
        f.next = 0;
        f.ended = false;
    });
}

// The cache: the shapes from the current seek position on that contain the position.
GPS_API void ShapeFile_SelectByIsInside(int handle, int position)
{
    Do<ShapeFile>(handle, [&](ShapeFile &f) {
        std::shared_ptr<Position> p = Get<Position>(position);
        CheckOpen(f);
        double x, y;
        PointInSystem(f.datumGridTemplate, *p, x, y);
        std::vector<std::shared_ptr<Shape>> selected;
        int count = f.cacheInitialized ? static_cast<int>(f.cache.size()) : RecordCount(f);
        for (int i = f.next; i < count; ++i)
        {
            std::shared_ptr<Shape> shape = f.cacheInitialized ? f.cache[i] : Record(f, i);
            if (Inside(*shape, x, y))
                selected.push_back(shape);
        }
        f.cache = selected;
        f.cacheInitialized = true;
        f.next = 0;
        f.ended = false;
    });
}

GPS_API int ShapeFile_IsCacheInitialized(int handle)
{
    return Call<ShapeFile>(handle, 0, [](ShapeFile &f) { return f.cacheInitialized ? 1 : 0; });
}

// Writes the cache into the file: shapes read from it in their records, new ones added.
GPS_API void ShapeFile_WriteCache(int handle)
{
    Do<ShapeFile>(handle, [](ShapeFile &f) {
        SHPHandle shp = Writable(f);
        int count = RecordCount(f);
        for (std::shared_ptr<Shape> &shape : f.cache)
            Write(shp, *shape, f.type, (shape->shapeId >= 0 && shape->shapeId < count) ? shape->shapeId : -1);
    });
}

GPS_API void ShapeFile_GetFileName(int handle, char16_t **name)
{
    Do<ShapeFile>(handle, [&](ShapeFile &f) { PutBstr(name, f.fileName); });
}

GPS_API int ShapeFile_GetShapeFileType(int handle) { return Call<ShapeFile>(handle, 0, [](ShapeFile &f) { return f.type; }); }

GPS_API void ShapeFile_SetShapeFileType(int handle, int type)
{
    Do<ShapeFile>(handle, [&](ShapeFile &f) {
        if (f.shp != nullptr && type != f.type)
            throw Failure{ERR_ARGUMENT, "the file's type is " + std::to_string(f.type)};
        f.type = type;
    });
}

GPS_API int ShapeFile_GetReadOnly(int handle) { return Call<ShapeFile>(handle, 0, [](ShapeFile &f) { return f.readOnly ? 1 : 0; }); }

GPS_API void ShapeFile_SetReadOnly(int handle, int readOnly)
{
    Do<ShapeFile>(handle, [&](ShapeFile &f) {
        if (!readOnly && f.mode == FILE_READ)
            throw Failure{ERR_FILE, "the file is open for reading"};
        f.readOnly = readOnly != 0;
    });
}

// The template belongs to the file: the handle returned names the same Position.
GPS_API int ShapeFile_GetDatumGridTemplate(int handle)
{
    return Call<ShapeFile>(handle, 0, [](ShapeFile &f) { return f.datumGridTemplate ? NewHandle(f.datumGridTemplate) : 0; });
}

GPS_API void ShapeFile_SetDatumGridTemplate(int handle, int position)
{
    Do<ShapeFile>(handle, [&](ShapeFile &f) { f.datumGridTemplate = position == 0 ? nullptr : Get<Position>(position); });
}

// "<name>.prj": the template's system as ESRI WKT.
GPS_API void ShapeFile_WriteProjection(int handle)
{
    Do<ShapeFile>(handle, [](ShapeFile &f) {
        if (!f.datumGridTemplate)
            throw Failure{ERR_UNSUPPORTED, "the file has no datum and grid template"};
        if (f.base.empty())
            throw Failure{ERR_FILE, "no shape file is open"};
        std::string wkt = EsriWkt(*f.datumGridTemplate);
        std::ofstream prj(f.base + ".prj", std::ios::trunc);
        prj << wkt;
        if (!prj)
            throw Failure{ERR_FILE, "cannot write " + f.base + ".prj"};
    });
}

GPS_API int ShapeFile_Copy(int handle)
{
    return Call<ShapeFile>(handle, 0, [](ShapeFile &f) {
        auto copy = std::make_shared<ShapeFile>();
        copy->fileName = f.fileName;
        copy->base = f.base;
        copy->mode = f.mode;
        copy->type = f.type;
        copy->readOnly = f.readOnly;
        copy->datumGridTemplate = f.datumGridTemplate;
        copy->cacheInitialized = f.cacheInitialized;
        for (const std::shared_ptr<Shape> &s : f.cache)
            copy->cache.push_back(std::make_shared<Shape>(*s));
        if (f.shp != nullptr)
            copy->shp = SHPOpen(f.base.c_str(), f.readOnly ? "rb" : "rb+");
        return NewHandle(copy);
    });
}

// Record id of the .dbf as a DataRecord: a column and a field for each DBF field.
GPS_API int ShapeFile_GetAttributeByID(int handle, int id)
{
    return Call<ShapeFile>(handle, 0, [&](ShapeFile &f) {
        DBFHandle dbf = f.base.empty() ? nullptr : DBFOpen(f.base.c_str(), "rb");
        if (dbf == nullptr)
            return 0;
        if (id < 0 || id >= DBFGetRecordCount(dbf))
        {
            DBFClose(dbf);
            return 0;
        }
        auto record = std::make_shared<DataRecord>();
        for (int i = 0; i < DBFGetFieldCount(dbf); ++i)
        {
            char name[32] = {0};  // field names have 11 characters at most
            DBFGetFieldInfo(dbf, i, name, nullptr, nullptr);
            auto field = std::make_shared<DataField>();
            std::string text = DBFReadStringAttribute(dbf, id, i);
            char type = DBFGetNativeFieldType(dbf, i);
            bool null = DBFIsAttributeNULL(dbf, id, i);
            if ((type == 'N' || type == 'F') && !null)
            {
                field->type = FIELD_NUMBER;
                field->number = DBFReadDoubleAttribute(dbf, id, i);
            }
            else if (type == 'L' && !null)
            {
                char c = text.empty() ? '?' : text[0];
                field->type = FIELD_LOGICAL;
                field->logical = (c == 'T' || c == 't' || c == 'Y' || c == 'y') ? 'T' : 'F';
            }
            else if (type == 'D' && !null && text.size() == 8)
            {
                field->type = FIELD_DATE;
                field->year = std::atoi(text.substr(0, 4).c_str());
                field->month = std::atoi(text.substr(4, 2).c_str());
                field->day = std::atoi(text.substr(6, 2).c_str());
            }
            else if (type != 'N' && type != 'F' && type != 'L' && type != 'D')
            {
                field->type = FIELD_STRING;
                field->text = text;
            }
            record->columns.push_back(name);
            record->fields.push_back(field);
        }
        DBFClose(dbf);
        return NewHandle(record);
    });
}
