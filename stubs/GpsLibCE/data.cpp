// Stand-in for the native library GpsLibCE: DataRecord and DataField. A getter of another type
// than the field's converts where the value allows: a number and its text, a logical and "T" or
// "F", a date and "YYYYMMDD"; else it is error -1.
#include "data.h"

#include <cstdio>
#include <cstdlib>

using namespace gpslib;

namespace
{
    Failure Unconvertible(const DataField &f, const char *wanted)
    {
        return Failure{ERR_ARGUMENT, "a field of type " + std::to_string(f.type) + " has no " + wanted + " value"};
    }

    std::string Text(const DataField &f)
    {
        char text[32];
        switch (f.type)
        {
        case FIELD_STRING:
            return f.text;
        case FIELD_NUMBER:
            std::snprintf(text, sizeof(text), "%.15g", f.number);
            return text;
        case FIELD_LOGICAL:
            return std::string(1, f.logical);
        case FIELD_DATE:
            std::snprintf(text, sizeof(text), "%04d%02d%02d", f.year, f.month, f.day);
            return text;
        default:
            throw Unconvertible(f, "string");
        }
    }

    double Number(const DataField &f)
    {
        if (f.type == FIELD_NUMBER)
            return f.number;
        if (f.type == FIELD_STRING)
        {
            const char *start = f.text.c_str();
            char *end = nullptr;
            double v = std::strtod(start, &end);
            while (end != nullptr && *end == ' ')
                ++end;
            if (end != start && end != nullptr && *end == 0)
                return v;
        }
        throw Unconvertible(f, "number");
    }

    char Logical(const DataField &f)
    {
        if (f.type == FIELD_LOGICAL)
            return f.logical;
        if (f.type == FIELD_STRING && (f.text == "T" || f.text == "F"))
            return f.text[0];
        throw Unconvertible(f, "logical");
    }

    void Date(const DataField &f, int &year, int &month, int &day)
    {
        if (f.type == FIELD_DATE)
        {
            year = f.year;
            month = f.month;
            day = f.day;
            return;
        }
        if (f.type == FIELD_STRING && f.text.size() == 8 && f.text.find_first_not_of("0123456789") == std::string::npos)
        {
            year = std::atoi(f.text.substr(0, 4).c_str());
            month = std::atoi(f.text.substr(4, 2).c_str());
            day = std::atoi(f.text.substr(6, 2).c_str());
            return;
        }
        throw Unconvertible(f, "date");
    }
}

GPS_API int DataField_New() { return New<DataField>(); }
GPS_API void DataField_Delete(int handle) { Delete(handle); }
GPS_API int DataField_GetErrHandle(int handle) { return handle; }
GPS_API int DataField_GetFieldType(int handle) { return Call<DataField>(handle, 0, [](DataField &f) { return f.type; }); }

// Gives the field another type, its value converted.
GPS_API void DataField_SetFieldType(int handle, int type)
{
    Do<DataField>(handle, [&](DataField &f) {
        DataField converted = f;
        if (type == FIELD_STRING)
            converted.text = Text(f);
        else if (type == FIELD_NUMBER)
            converted.number = Number(f);
        else if (type == FIELD_LOGICAL)
            converted.logical = Logical(f);
        else if (type == FIELD_DATE)
            Date(f, converted.year, converted.month, converted.day);
        else if (type != FIELD_NOT_SET)
            throw Failure{ERR_ARGUMENT, "field type " + std::to_string(type)};
        f.type = type;
        f.text = converted.text;
        f.number = converted.number;
        f.logical = converted.logical;
        f.year = converted.year;
        f.month = converted.month;
        f.day = converted.day;
    });
}

GPS_API int DataField_SetStrField(int handle, const char *text)
{
    Do<DataField>(handle, [&](DataField &f) {
        f.type = FIELD_STRING;
        f.text = text != nullptr ? text : "";
    });
    return 0;
}

GPS_API int DataField_GetStrField(int handle, char16_t **text)
{
    Do<DataField>(handle, [&](DataField &f) { PutBstr(text, Text(f)); });
    return 0;
}

GPS_API void DataField_SetNumberField(int handle, double number)
{
    Do<DataField>(handle, [&](DataField &f) {
        f.type = FIELD_NUMBER;
        f.number = number;
    });
}

GPS_API void DataField_GetNumberField(int handle, double *number)
{
    Do<DataField>(handle, [&](DataField &f) { *number = Number(f); });
}

GPS_API void DataField_SetLogicalField(int handle, char logical)
{
    Do<DataField>(handle, [&](DataField &f) {
        f.type = FIELD_LOGICAL;
        f.logical = logical;
    });
}

GPS_API int DataField_GetLogicalField(int handle)
{
    return Call<DataField>(handle, 0, [](DataField &f) { return static_cast<int>(Logical(f)); });
}

GPS_API void DataField_SetDateField(int handle, int year, int month, int day)
{
    Do<DataField>(handle, [&](DataField &f) {
        f.type = FIELD_DATE;
        f.year = year;
        f.month = month;
        f.day = day;
    });
}

GPS_API void DataField_GetDateField(int handle, int *year, int *month, int *day)
{
    Do<DataField>(handle, [&](DataField &f) { Date(f, *year, *month, *day); });
}

GPS_API int DataRecord_New() { return New<DataRecord>(); }
GPS_API void DataRecord_Delete(int handle) { Delete(handle); }
GPS_API int DataRecord_GetErrHandle(int handle) { return handle; }
GPS_API int DataRecord_GetCount(int handle) { return Call<DataRecord>(handle, 0, [](DataRecord &r) { return static_cast<int>(r.fields.size()); }); }

// The record's field: the handle names the same object (0 outside the record).
GPS_API int DataRecord_GetFieldByIndex(int handle, int index)
{
    return Call<DataRecord>(handle, 0, [&](DataRecord &r) {
        return (index >= 0 && index < static_cast<int>(r.fields.size())) ? NewHandle(r.fields[index]) : 0;
    });
}

GPS_API void DataRecord_AddField(int handle, int field)
{
    Do<DataRecord>(handle, [&](DataRecord &r) { r.fields.push_back(Get<DataField>(field)); });
}

GPS_API void DataRecord_AddColumn(int handle, const char *column)
{
    Do<DataRecord>(handle, [&](DataRecord &r) { r.columns.push_back(column != nullptr ? column : ""); });
}

GPS_API int DataRecord_GetColumnNameByIndex(int handle, int index, char16_t **name)
{
    Do<DataRecord>(handle, [&](DataRecord &r) {
        if (index < 0 || index >= static_cast<int>(r.columns.size()))
            throw Failure{ERR_ARGUMENT, "column " + std::to_string(index)};
        PutBstr(name, r.columns[index]);
    });
    return 0;
}
