// Stand-in for the native library GpsLibCE (see README): the handle table, error objects and
// strings that every part of it shares.
#pragma once

#include <cstdint>
#include <map>
#include <memory>
#include <mutex>
#include <string>

#define GPS_API extern "C" __attribute__((visibility("default")))

namespace gpslib
{
    // The fixed list of error numbers (also in the README).
    enum ErrorNumber : int16_t
    {
        ERR_NONE = 0,
        ERR_ARGUMENT = -1,     // bad argument or index
        ERR_HANDLE = -2,       // bad handle
        ERR_UNSUPPORTED = -3,  // not supported
        ERR_FILE = -4,         // file or port error
        ERR_SENTENCE = -5,     // malformed sentence or checksum
        ERR_LICENCE = -6,      // licence refused
        ERR_END_OF_FILE = -21  // read past the end of a shape file
    };

    // Thrown inside a call; the call records it in the object's error.
    struct Failure
    {
        int16_t number;
        std::string text;
    };

    // Everything a handle can name. Each object keeps the error of the last call made on it.
    struct Object
    {
        virtual ~Object() = default;
        int16_t errorNumber = ERR_NONE;
        std::string errorText;
    };

    // One lock for the whole library: every call holds it, and a call that waits releases it.
    std::recursive_mutex &Lock();

    // Handles are ints naming shared objects; several handles may name the same object.
    int NewHandle(std::shared_ptr<Object> object);
    void Delete(int handle);
    std::shared_ptr<Object> Find(int handle);

    template <class T>
    std::shared_ptr<T> Get(int handle)
    {
        std::shared_ptr<T> object = std::dynamic_pointer_cast<T>(Find(handle));
        if (!object)
            throw Failure{ERR_HANDLE, "bad handle " + std::to_string(handle)};
        return object;
    }

    // Runs one call on the object behind handle: its error is cleared first and set from a
    // Failure. The value returned by body is handed on, or fallback after a failure.
    template <class T, class R, class F>
    R Call(int handle, R fallback, F body)
    {
        // Taken before the lock, so that an object losing its last owner here goes after it.
        std::shared_ptr<T> object = std::dynamic_pointer_cast<T>(Find(handle));
        std::lock_guard<std::recursive_mutex> guard(Lock());
        if (!object)
            return fallback;
        object->errorNumber = ERR_NONE;
        object->errorText.clear();
        try
        {
            return body(*object);
        }
        catch (const Failure &failure)
        {
            object->errorNumber = failure.number;
            object->errorText = failure.text;
            return fallback;
        }
    }

    template <class T, class F>
    void Do(int handle, F body)
    {
        Call<T>(handle, 0, [&](T &object) { body(object); return 0; });
    }

    // A new handle for a new object of type T.
    template <class T>
    int New()
    {
        std::lock_guard<std::recursive_mutex> guard(Lock());
        return NewHandle(std::make_shared<T>());
    }

    // A BSTR (length-prefixed UTF-16, freed by oleaut32's SysFreeString) of UTF-8 text.
    char16_t *Bstr(const std::string &text);
    // Writes a BSTR of text into *out, when out is given.
    void PutBstr(char16_t **out, const std::string &text);
    // UTF-16 text coming in (CharSet.Unicode) as UTF-8.
    std::string FromUtf16(const char16_t *text);
}
