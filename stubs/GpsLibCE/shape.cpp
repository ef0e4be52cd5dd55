// Stand-in for the native library GpsLibCE: Shape, parts of nodes with a current part and node,
// and the planar geometry the program asks of it.
#include "shape.h"

#include <algorithm>
#include <cmath>
#include <limits>

using namespace gpslib;

namespace
{
    std::vector<Node> &CurrentPart(Shape &s)
    {
        if (s.partIndex < 0 || s.partIndex >= static_cast<int>(s.parts.size()))
            throw Failure{ERR_ARGUMENT, "no current part"};
        return s.parts[s.partIndex];
    }

    Node &CurrentNode(Shape &s)
    {
        std::vector<Node> &part = CurrentPart(s);
        if (s.nodeIndex < 0 || s.nodeIndex >= static_cast<int>(part.size()))
            throw Failure{ERR_ARGUMENT, "no current node"};
        return part[s.nodeIndex];
    }

    // A change of the shape: refused while it is locked, counted when it is made.
    void Change(Shape &s)
    {
        if (s.locked)
            throw Failure{ERR_ARGUMENT, "the shape is locked"};
        s.modified++;
    }

    // A change of its size: refused while the size is fixed, too.
    void Resize(Shape &s)
    {
        if (s.fixedSize)
            throw Failure{ERR_ARGUMENT, "the shape's size is fixed"};
        Change(s);
    }

    // Where index inserts into a list of count items (-1 or past the end appends).
    int InsertAt(int index, size_t count)
    {
        return (index < 0 || index > static_cast<int>(count)) ? static_cast<int>(count) : index;
    }

    // Twice the signed area of a ring, clockwise positive.
    double SignedArea(const std::vector<Node> &ring)
    {
        double sum = 0;
        for (size_t i = 0; i < ring.size(); ++i)
        {
            const Node &a = ring[i], &b = ring[(i + 1) % ring.size()];
            sum += a.x * b.y - b.x * a.y;
        }
        return -sum / 2;
    }

    double SegmentDistance(double x, double y, const Node &a, const Node &b)
    {
        double dx = b.x - a.x, dy = b.y - a.y;
        double length2 = dx * dx + dy * dy;
        double t = length2 == 0 ? 0 : std::max(0.0, std::min(1.0, ((x - a.x) * dx + (y - a.y) * dy) / length2));
        return std::hypot(x - (a.x + t * dx), y - (a.y + t * dy));
    }

    double Cross(const Node &o, const Node &a, const Node &b)
    {
        return (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x);
    }

    bool OnSegment(const Node &a, const Node &b, const Node &p)
    {
        return std::min(a.x, b.x) <= p.x && p.x <= std::max(a.x, b.x) && std::min(a.y, b.y) <= p.y && p.y <= std::max(a.y, b.y);
    }

    // Whether segments ab and cd meet (touching counts).
    bool Meet(const Node &a, const Node &b, const Node &c, const Node &d)
    {
        double d1 = Cross(c, d, a), d2 = Cross(c, d, b), d3 = Cross(a, b, c), d4 = Cross(a, b, d);
        if (((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0)))
            return true;
        return (d1 == 0 && OnSegment(c, d, a)) || (d2 == 0 && OnSegment(c, d, b)) ||
               (d3 == 0 && OnSegment(a, b, c)) || (d4 == 0 && OnSegment(a, b, d));
    }

    // The position's point in the shape's system: x and y as the shape keeps them.
    void InSystem(const Shape &s, const Position &position, double &x, double &y)
    {
        PointInSystem(s.datumGridTemplate, position, x, y);
    }

    // A node as a Position in the shape's system (Z is the altitude).
    std::shared_ptr<Position> FromSystem(const std::shared_ptr<Position> &system, const Node &node)
    {
        auto p = std::make_shared<Position>();
        if (system)
        {
            p->datum = system->datum;
            p->customDatum = system->customDatum;
            p->grid = system->grid;
            p->zone = static_cast<int16_t>(Zone(*system));
            p->customGrid = system->customGrid;
        }
        if (p->grid != GRID_NO_GRID)
        {
            FromGrid(*p, node.x, node.y);
        }
        else
        {
            SetLatitude(*p, node.y);
            SetLongitude(*p, node.x);
        }
        p->altitude = node.z;
        return p;
    }

    // The distance to the nearest node (segments false) or segment, whose (first) node becomes
    // current.
    double Closest(Shape &s, double x, double y, bool segments)
    {
        double best = std::numeric_limits<double>::infinity();
        size_t step = segments ? 1 : 0;
        for (size_t i = 0; i < s.parts.size(); ++i)
            for (size_t j = 0; j + step < s.parts[i].size(); ++j)
            {
                double d = SegmentDistance(x, y, s.parts[i][j], s.parts[i][j + step]);
                if (d < best)
                {
                    best = d;
                    s.partIndex = static_cast<int>(i);
                    s.nodeIndex = static_cast<int>(j);
                }
            }
        if (std::isinf(best))
            throw Failure{ERR_ARGUMENT, segments ? "the shape has no segment" : "the shape has no node"};
        return best;
    }

    int NewShape(const Shape &s)
    {
        auto copy = std::make_shared<Shape>(s);
        copy->errorNumber = ERR_NONE;
        copy->errorText.clear();
        copy->locked = false;
        if (s.datumGridTemplate)
            copy->datumGridTemplate = std::make_shared<Position>(*s.datumGridTemplate);
        return NewHandle(copy);
    }
}

namespace gpslib
{
    void PointInSystem(const std::shared_ptr<Position> &system, const Position &position, double &x, double &y)
    {
        Position p = position;
        int16_t datum = system ? system->datum : DATUM_WGS_84;
        ToDatum(p, datum, system ? system->customDatum : nullptr, p.latitude, p.longitude);
        p.datum = datum;
        if (system && system->grid != GRID_NO_GRID)
        {
            p.customDatum = system->customDatum;
            p.grid = system->grid;
            p.zone = static_cast<int16_t>(Zone(*system));
            p.customGrid = system->customGrid;
            ToGrid(p, x, y);
        }
        else
        {
            x = p.longitude;
            y = p.latitude;
        }
    }

    Box BoundingBox(const std::vector<const Shape *> &shapes)
    {
        Box box;
        bool first = true;
        for (const Shape *s : shapes)
            for (const std::vector<Node> &part : s->parts)
                for (const Node &n : part)
                {
                    if (first)
                    {
                        box = {n.x, n.x, n.y, n.y, n.z, n.z, n.m, n.m};
                        first = false;
                    }
                    box.xMin = std::min(box.xMin, n.x);
                    box.xMax = std::max(box.xMax, n.x);
                    box.yMin = std::min(box.yMin, n.y);
                    box.yMax = std::max(box.yMax, n.y);
                    box.zMin = std::min(box.zMin, n.z);
                    box.zMax = std::max(box.zMax, n.z);
                    box.mMin = std::min(box.mMin, n.m);
                    box.mMax = std::max(box.mMax, n.m);
                }
        return box;
    }

    bool Inside(const Shape &s, double x, double y)
    {
        bool inside = false;
        for (const std::vector<Node> &part : s.parts)
            for (size_t i = 0, j = part.size() - 1; i < part.size(); j = i++)
            {
                const Node &a = part[i], &b = part[j];
                if ((a.y > y) != (b.y > y) && x < (b.x - a.x) * (y - a.y) / (b.y - a.y) + a.x)
                    inside = !inside;
            }
        return inside;
    }
}

GPS_API int Shape_New() { return New<Shape>(); }
GPS_API void Shape_Delete(int handle) { Delete(handle); }
GPS_API int Shape_GetErrHandle(int handle) { return handle; }

GPS_API void Shape_LockObject(int handle) { Do<Shape>(handle, [](Shape &s) { s.locked = true; }); }
GPS_API void Shape_UnlockObject(int handle) { Do<Shape>(handle, [](Shape &s) { s.locked = false; }); }

GPS_API void Shape_NewPart(int handle, int index)
{
    Do<Shape>(handle, [&](Shape &s) {
        Resize(s);
        int at = InsertAt(index, s.parts.size());
        s.parts.insert(s.parts.begin() + at, std::vector<Node>());
        s.partIndex = at;
        s.nodeIndex = -1;
    });
}

GPS_API void Shape_DeletePart(int handle)
{
    Do<Shape>(handle, [](Shape &s) {
        CurrentPart(s);
        Resize(s);
        s.parts.erase(s.parts.begin() + s.partIndex);
        s.partIndex = std::min(s.partIndex, static_cast<int>(s.parts.size()) - 1);
        s.nodeIndex = -1;
    });
}

GPS_API void Shape_ClearPart(int handle)
{
    Do<Shape>(handle, [](Shape &s) {
        CurrentPart(s);
        Resize(s);
        s.parts[s.partIndex].clear();
        s.nodeIndex = -1;
    });
}

GPS_API void Shape_ClearShape(int handle)
{
    Do<Shape>(handle, [](Shape &s) {
        Resize(s);
        s.parts.clear();
        s.partIndex = s.nodeIndex = -1;
    });
}

GPS_API void Shape_InvertPart(int handle)
{
    Do<Shape>(handle, [](Shape &s) {
        std::vector<Node> &part = CurrentPart(s);
        Change(s);
        std::reverse(part.begin(), part.end());
    });
}

GPS_API void Shape_NewNode(int handle, int index)
{
    Do<Shape>(handle, [&](Shape &s) {
        std::vector<Node> &part = CurrentPart(s);
        Resize(s);
        int at = InsertAt(index, part.size());
        part.insert(part.begin() + at, Node());
        s.nodeIndex = at;
    });
}

GPS_API void Shape_DeleteNode(int handle)
{
    Do<Shape>(handle, [](Shape &s) {
        CurrentNode(s);
        Resize(s);
        std::vector<Node> &part = s.parts[s.partIndex];
        part.erase(part.begin() + s.nodeIndex);
        s.nodeIndex = std::min(s.nodeIndex, static_cast<int>(part.size()) - 1);
    });
}

GPS_API void Shape_SetNode(int handle, double *x, double *y, double *z, double *m)
{
    Do<Shape>(handle, [&](Shape &s) {
        Node &n = CurrentNode(s);
        Change(s);
        n = {*x, *y, *z, *m};
    });
}

GPS_API void Shape_GetNode(int handle, double *x, double *y, double *z, double *m)
{
    *x = *y = *z = *m = 0;
    Do<Shape>(handle, [&](Shape &s) {
        Node &n = CurrentNode(s);
        *x = n.x;
        *y = n.y;
        *z = n.z;
        *m = n.m;
    });
}

#define SHAPE_COORDINATE(Name, field)                                                                            \
    GPS_API void Shape_Get##Name(int handle, double *v) { Do<Shape>(handle, [&](Shape &s) { *v = CurrentNode(s).field; }); } \
    GPS_API void Shape_Set##Name(int handle, double *v)                                                          \
    {                                                                                                            \
        Do<Shape>(handle, [&](Shape &s) {                                                                        \
            Node &n = CurrentNode(s);                                                                            \
            Change(s);                                                                                           \
            n.field = *v;                                                                                        \
        });                                                                                                      \
    }

SHAPE_COORDINATE(X, x)
SHAPE_COORDINATE(Y, y)
SHAPE_COORDINATE(Z, z)
SHAPE_COORDINATE(M, m)

// The current node as a Position in the shape's system, and a Position (in any system) into it.
GPS_API int Shape_GetPosition(int handle)
{
    return Call<Shape>(handle, 0, [](Shape &s) { return NewHandle(FromSystem(s.datumGridTemplate, CurrentNode(s))); });
}

GPS_API void Shape_SetPosition(int handle, int position)
{
    Do<Shape>(handle, [&](Shape &s) {
        std::shared_ptr<Position> p = Get<Position>(position);
        Node &n = CurrentNode(s);
        Change(s);
        InSystem(s, *p, n.x, n.y);
        n.z = p->altitude;
    });
}

GPS_API void Shape_SetNode2(int handle, int position) { Shape_SetPosition(handle, position); }

GPS_API void Shape_FixedPartCount(int handle, int count)
{
    Do<Shape>(handle, [&](Shape &s) {
        if (count < 0)
            throw Failure{ERR_ARGUMENT, "part count " + std::to_string(count)};
        Change(s);
        s.parts.resize(count);
        s.partIndex = std::min(s.partIndex, count - 1);
        s.nodeIndex = -1;
    });
}

GPS_API void Shape_FixedNodeCount(int handle, int partIndex, int count)
{
    Do<Shape>(handle, [&](Shape &s) {
        if (partIndex < 0 || partIndex >= static_cast<int>(s.parts.size()) || count < 0)
            throw Failure{ERR_ARGUMENT, "part " + std::to_string(partIndex) + ", node count " + std::to_string(count)};
        Change(s);
        s.parts[partIndex].resize(count);
        if (partIndex == s.partIndex)
            s.nodeIndex = std::min(s.nodeIndex, count - 1);
    });
}

GPS_API int Shape_GetFixedSize(int handle) { return Call<Shape>(handle, 0, [](Shape &s) { return s.fixedSize ? 1 : 0; }); }
GPS_API void Shape_SetFixedSize(int handle, int v) { Do<Shape>(handle, [&](Shape &s) { s.fixedSize = v != 0; }); }
GPS_API int Shape_GetPixelShape(int handle) { return Call<Shape>(handle, 0, [](Shape &s) { return s.pixel ? 1 : 0; }); }
GPS_API void Shape_SetPixelShape(int handle, int v) { Do<Shape>(handle, [&](Shape &s) { s.pixel = v != 0; }); }

// The template belongs to the shape: the handle returned names the same Position.
GPS_API int Shape_GetDatumGridTemplate(int handle)
{
    return Call<Shape>(handle, 0, [](Shape &s) { return s.datumGridTemplate ? NewHandle(s.datumGridTemplate) : 0; });
}

GPS_API void Shape_SetDatumGridTemplate(int handle, int position)
{
    Do<Shape>(handle, [&](Shape &s) { s.datumGridTemplate = position == 0 ? nullptr : Get<Position>(position); });
}

// Every node into position's system, which becomes the shape's; a pixel shape stays as it is.
GPS_API void Shape_ConvertDatumGrid(int handle, int position)
{
    Do<Shape>(handle, [&](Shape &s) {
        std::shared_ptr<Position> target = Get<Position>(position);
        if (s.pixel)
            return;
        Change(s);
        Shape converted;
        converted.datumGridTemplate = target;
        std::vector<std::vector<Node>> parts = s.parts;
        for (std::vector<Node> &part : parts)
            for (Node &n : part)
                InSystem(converted, *FromSystem(s.datumGridTemplate, n), n.x, n.y);
        s.parts = parts;
        s.datumGridTemplate = target;
    });
}

GPS_API int Shape_GetPartCount(int handle) { return Call<Shape>(handle, 0, [](Shape &s) { return static_cast<int>(s.parts.size()); }); }

GPS_API int Shape_GetNodeCount(int handle)
{
    return Call<Shape>(handle, 0, [](Shape &s) {
        return (s.partIndex >= 0 && s.partIndex < static_cast<int>(s.parts.size())) ? static_cast<int>(s.parts[s.partIndex].size()) : 0;
    });
}

GPS_API int Shape_GetTotalNodeCount(int handle)
{
    return Call<Shape>(handle, 0, [](Shape &s) {
        size_t total = 0;
        for (const std::vector<Node> &part : s.parts)
            total += part.size();
        return static_cast<int>(total);
    });
}

GPS_API int Shape_GetModifiedCount(int handle) { return Call<Shape>(handle, 0, [](Shape &s) { return s.modified; }); }
GPS_API int Shape_GetPartIndex(int handle) { return Call<Shape>(handle, 0, [](Shape &s) { return s.partIndex; }); }

// Choosing a part makes its first node current.
GPS_API void Shape_SetPartIndex(int handle, int v)
{
    Do<Shape>(handle, [&](Shape &s) {
        if (v < -1 || v >= static_cast<int>(s.parts.size()))
            throw Failure{ERR_ARGUMENT, "part " + std::to_string(v)};
        s.partIndex = v;
        s.nodeIndex = (v >= 0 && !s.parts[v].empty()) ? 0 : -1;
    });
}

GPS_API int Shape_GetNodeIndex(int handle) { return Call<Shape>(handle, 0, [](Shape &s) { return s.nodeIndex; }); }

GPS_API void Shape_SetNodeIndex(int handle, int v)
{
    Do<Shape>(handle, [&](Shape &s) {
        if (v < -1 || v >= static_cast<int>(CurrentPart(s).size()))
            throw Failure{ERR_ARGUMENT, "node " + std::to_string(v)};
        s.nodeIndex = v;
    });
}

GPS_API int Shape_GetShapeID(int handle) { return Call<Shape>(handle, 0, [](Shape &s) { return s.shapeId; }); }
GPS_API void Shape_SetShapeID(int handle, int v) { Do<Shape>(handle, [&](Shape &s) { s.shapeId = v; }); }

GPS_API int Shape_GetNodeID(int handle)
{
    return Call<Shape>(handle, -1, [](Shape &s) {
        if (s.partIndex < 0 || s.nodeIndex < 0)
            return -1;
        int id = s.nodeIndex;
        for (int i = 0; i < s.partIndex; ++i)
            id += static_cast<int>(s.parts[i].size());
        return id;
    });
}

GPS_API void Shape_Area(int handle, double *v)
{
    Do<Shape>(handle, [&](Shape &s) {
        double sum = 0;
        for (const std::vector<Node> &part : s.parts)
            sum += SignedArea(part);
        *v = std::fabs(sum);
    });
}

GPS_API void Shape_PartArea(int handle, double *v)
{
    Do<Shape>(handle, [&](Shape &s) { *v = std::fabs(SignedArea(CurrentPart(s))); });
}

// The length along the current part from node start to node stop.
GPS_API void Shape_Distance(int handle, int start, int stop, double *v)
{
    Do<Shape>(handle, [&](Shape &s) {
        std::vector<Node> &part = CurrentPart(s);
        int n = static_cast<int>(part.size());
        if (start < 0 || stop < 0 || start >= n || stop >= n)
            throw Failure{ERR_ARGUMENT, "nodes " + std::to_string(start) + " to " + std::to_string(stop)};
        double length = 0;
        for (int i = std::min(start, stop); i < std::max(start, stop); ++i)
            length += std::hypot(part[i + 1].x - part[i].x, part[i + 1].y - part[i].y);
        *v = length;
    });
}

GPS_API int Shape_IsInside(int handle, double *x, double *y)
{
    return Call<Shape>(handle, 0, [&](Shape &s) { return Inside(s, *x, *y) ? 1 : 0; });
}

GPS_API int Shape_IsInside2(int handle, int position)
{
    return Call<Shape>(handle, 0, [&](Shape &s) {
        double x, y;
        InSystem(s, *Get<Position>(position), x, y);
        return Inside(s, x, y) ? 1 : 0;
    });
}

GPS_API void Shape_FindClosestNode(int handle, double *x, double *y, double *v)
{
    Do<Shape>(handle, [&](Shape &s) { *v = Closest(s, *x, *y, false); });
}

GPS_API void Shape_FindClosestNode2(int handle, int position, double *v)
{
    Do<Shape>(handle, [&](Shape &s) {
        double x, y;
        InSystem(s, *Get<Position>(position), x, y);
        *v = Closest(s, x, y, false);
    });
}

GPS_API void Shape_FindClosestVector(int handle, double *x, double *y, double *v)
{
    Do<Shape>(handle, [&](Shape &s) { *v = Closest(s, *x, *y, true); });
}

GPS_API void Shape_FindClosestVector2(int handle, int position, double *v)
{
    Do<Shape>(handle, [&](Shape &s) {
        double x, y;
        InSystem(s, *Get<Position>(position), x, y);
        *v = Closest(s, x, y, true);
    });
}

// Segments cross, or one shape holds a node of the other.
GPS_API int Shape_IsIntersecting(int handle, int other)
{
    return Call<Shape>(handle, 0, [&](Shape &s) {
        std::shared_ptr<Shape> o = Get<Shape>(other);
        for (const std::vector<Node> &a : s.parts)
            for (const std::vector<Node> &b : o->parts)
                for (size_t i = 0; i + 1 < a.size(); ++i)
                    for (size_t j = 0; j + 1 < b.size(); ++j)
                        if (Meet(a[i], a[i + 1], b[j], b[j + 1]))
                            return 1;
        for (const std::vector<Node> &b : o->parts)
            for (const Node &n : b)
                if (Inside(s, n.x, n.y))
                    return 1;
        for (const std::vector<Node> &a : s.parts)
            for (const Node &n : a)
                if (Inside(*o, n.x, n.y))
                    return 1;
        return 0;
    });
}

// Every part closed, of 4 nodes or more, and no segment meeting another but its neighbours.
GPS_API int Shape_IsCleanPolygon(int handle)
{
    return Call<Shape>(handle, 0, [](Shape &s) {
        if (s.parts.empty())
            return 0;
        for (const std::vector<Node> &part : s.parts)
        {
            if (part.size() < 4 || part.front().x != part.back().x || part.front().y != part.back().y)
                return 0;
        }
        for (size_t p = 0; p < s.parts.size(); ++p)
            for (size_t q = p; q < s.parts.size(); ++q)
            {
                const std::vector<Node> &a = s.parts[p], &b = s.parts[q];
                size_t na = a.size() - 1, nb = b.size() - 1;
                for (size_t i = 0; i < na; ++i)
                    for (size_t j = (p == q ? i + 1 : 0); j < nb; ++j)
                    {
                        bool neighbours = p == q && (j == i + 1 || (i == 0 && j == na - 1));
                        if (!neighbours && Meet(a[i], a[i + 1], b[j], b[j + 1]))
                            return 0;
                    }
            }
        return 1;
    });
}

GPS_API int Shape_Copy(int handle)
{
    return Call<Shape>(handle, 0, [](Shape &s) { return NewShape(s); });
}

// A one-part shape of the current part's nodes start to stop.
GPS_API int Shape_Copy2(int handle, int start, int stop)
{
    return Call<Shape>(handle, 0, [&](Shape &s) {
        std::vector<Node> &part = CurrentPart(s);
        if (start < 0 || stop < start || stop >= static_cast<int>(part.size()))
            throw Failure{ERR_ARGUMENT, "nodes " + std::to_string(start) + " to " + std::to_string(stop)};
        Shape piece = s;
        piece.parts.assign(1, std::vector<Node>(part.begin() + start, part.begin() + stop + 1));
        piece.partIndex = 0;
        piece.nodeIndex = 0;
        piece.fixedSize = false;
        return NewShape(piece);
    });
}

GPS_API void Shape_GetBoundingBox(int handle, double *xMin, double *xMax, double *yMin, double *yMax,
                                  double *zMin, double *zMax, double *mMin, double *mMax)
{
    Box box;
    Do<Shape>(handle, [&](Shape &s) { box = BoundingBox({&s}); });
    *xMin = box.xMin; *xMax = box.xMax; *yMin = box.yMin; *yMax = box.yMax;
    *zMin = box.zMin; *zMax = box.zMax; *mMin = box.mMin; *mMax = box.mMax;
}
