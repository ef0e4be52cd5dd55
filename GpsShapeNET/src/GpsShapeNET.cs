/*
 * Defines the integer codes the shape library uses for geometry types, attribute field types and
 * file open modes.
 */
using GpsToolsNET;

namespace GpsShapeNET
{
    public enum ShapeFileType
    {
        /// <summary>
        /// The codes are not contiguous, so casting an arbitrary integer can give a value with no
        /// named member.
        /// </summary>
        SHAPE_NULL_SHAPE = 0,
        SHAPE_TYPE_POINT = 1,
        SHAPE_TYPE_POLYLINE = 3,
        SHAPE_TYPE_POLYGON = 5,
        SHAPE_TYPE_MULTIPOINT = 8,
        SHAPE_TYPE_POINT_Z = 11,
        SHAPE_TYPE_POLYLINE_Z = 13,
        SHAPE_TYPE_POLYGON_Z = 15,
        SHAPE_TYPE_MULTIPOINT_Z = 18,
        SHAPE_TYPE_POINT_M = 21,
        SHAPE_TYPE_POLYLINE_M = 23,
        SHAPE_TYPE_POLYGON_M = 25,
        SHAPE_TYPE_MULTIPOINT_M = 28,
        SHAPE_TYPE_MULTI_MATCH = 31
    };


    //--------------------------------------------------
    public enum FieldType
    {
        gtNotSetType = 0,
        gtStringType = 1,
        gtNumberType = 2,
        gtLogicalType = 3,
        gtDateType = 4
    };

    //--------------------------------------------------
    public enum FileMode
    {
        FILE_READ = 1,
        FILE_WRITE = 2,
        /// <summary>
        /// It has no explicit value, so it takes the next one, 3.
        /// </summary>
        FILE_APPEND
    };
}
