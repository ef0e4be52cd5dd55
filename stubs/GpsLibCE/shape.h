// Stand-in for the native library GpsLibCE: shapes of parts and nodes (GpsShapeNET.Shape).
#pragma once

#include "position.h"

#include <vector>

namespace gpslib
{
    struct Node
    {
        double x = 0, y = 0, z = 0, m = 0;  // x easting or longitude, y northing or latitude
    };

    struct Shape : Object
    {
        std::vector<std::vector<Node>> parts;
        int partIndex = -1;  // the current part and node, -1 when none
        int nodeIndex = -1;
        int shapeId = -1;    // the record number in a file, -1 for a new shape
        int modified = 0;
        bool fixedSize = false;
        bool locked = false;
        bool pixel = false;
        std::shared_ptr<Position> datumGridTemplate;  // the system of the coordinates; none: plain numbers
    };

    struct Box
    {
        double xMin = 0, xMax = 0, yMin = 0, yMax = 0, zMin = 0, zMax = 0, mMin = 0, mMax = 0;
    };

    // Min and max of every node of the shapes (zeros when there is none).
    Box BoundingBox(const std::vector<const Shape *> &shapes);
    // Even-odd over all parts.
    bool Inside(const Shape &shape, double x, double y);
    // The position's point as x and y of shapes in system (none: longitude and latitude on WGS 84).
    void PointInSystem(const std::shared_ptr<Position> &system, const Position &position, double &x, double &y);
}
