// Stand-in for the native library GpsLibCE: attribute records of named fields (GpsShapeNET
// DataRecord and DataField).
#pragma once

#include "common.h"

#include <vector>

namespace gpslib
{
    // FieldType members.
    enum { FIELD_NOT_SET = 0, FIELD_STRING = 1, FIELD_NUMBER = 2, FIELD_LOGICAL = 3, FIELD_DATE = 4 };

    // A value of the type its last typed setter gave it.
    struct DataField : Object
    {
        int type = FIELD_NOT_SET;
        std::string text;
        double number = 0;
        char logical = 0;
        int year = 0, month = 0, day = 0;
    };

    struct DataRecord : Object
    {
        std::vector<std::string> columns;
        std::vector<std::shared_ptr<DataField>> fields;
    };
}
