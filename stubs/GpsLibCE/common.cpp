// Stand-in for the native library GpsLibCE: handle table, errors, strings, Version and License.
#include "common.h"

#include <codecvt>
#include <cstdlib>
#include <cstring>
#include <locale>

namespace gpslib
{
    namespace
    {
        std::map<int, std::shared_ptr<Object>> &Table()
        {
            static std::map<int, std::shared_ptr<Object>> table;
            return table;
        }

        int g_lastHandle = 0;

        std::string Describe(int16_t number)
        {
            switch (number)
            {
            case ERR_ARGUMENT: return "Bad argument or index";
            case ERR_HANDLE: return "Bad handle";
            case ERR_UNSUPPORTED: return "Not supported";
            case ERR_FILE: return "File or port error";
            case ERR_SENTENCE: return "Malformed sentence or checksum";
            case ERR_LICENCE: return "Licence refused";
            case ERR_END_OF_FILE: return "Read past the end of the shape file";
            default: return "Error";
            }
        }
    }

    std::recursive_mutex &Lock()
    {
        static std::recursive_mutex lock;
        return lock;
    }

    int NewHandle(std::shared_ptr<Object> object)
    {
        std::lock_guard<std::recursive_mutex> guard(Lock());
        int handle = ++g_lastHandle;
        Table()[handle] = std::move(object);
        return handle;
    }

    void Delete(int handle)
    {
        std::shared_ptr<Object> last;
        {
            std::lock_guard<std::recursive_mutex> guard(Lock());
            auto found = Table().find(handle);
            if (found == Table().end())
                return;
            last = std::move(found->second);
            Table().erase(found);
        }
        // The object itself is destroyed here, outside the lock, when this was its last handle.
    }

    std::shared_ptr<Object> Find(int handle)
    {
        std::lock_guard<std::recursive_mutex> guard(Lock());
        auto found = Table().find(handle);
        return found == Table().end() ? nullptr : found->second;
    }

    char16_t *Bstr(const std::string &text)
    {
        std::u16string wide = std::wstring_convert<std::codecvt_utf8_utf16<char16_t>, char16_t>().from_bytes(text);
        uint32_t bytes = static_cast<uint32_t>(wide.size() * sizeof(char16_t));
        char *block = static_cast<char *>(std::malloc(sizeof(uint32_t) + bytes + sizeof(char16_t)));
        std::memcpy(block, &bytes, sizeof(uint32_t));
        char16_t *chars = reinterpret_cast<char16_t *>(block + sizeof(uint32_t));
        std::memcpy(chars, wide.data(), bytes);
        chars[wide.size()] = 0;
        return chars;
    }

    void PutBstr(char16_t **out, const std::string &text)
    {
        if (out != nullptr)
            *out = Bstr(text);
    }

    std::string FromUtf16(const char16_t *text)
    {
        if (text == nullptr)
            return std::string();
        return std::wstring_convert<std::codecvt_utf8_utf16<char16_t>, char16_t>().to_bytes(text);
    }

    std::string ErrorText(int16_t number, const std::string &detail)
    {
        return detail.empty() ? Describe(number) : Describe(number) + ": " + detail;
    }
}

using namespace gpslib;

// An object's error handle is its own handle: it reads the error of the object behind it.
GPS_API int16_t Error_ErrNum(int handle)
{
    std::shared_ptr<Object> object = Find(handle);
    return object ? object->errorNumber : static_cast<int16_t>(ERR_HANDLE);
}

GPS_API int16_t Error_ErrDesc(int handle, char16_t **message)
{
    std::lock_guard<std::recursive_mutex> guard(Lock());
    std::shared_ptr<Object> object = Find(handle);
    int16_t number = object ? object->errorNumber : static_cast<int16_t>(ERR_HANDLE);
    PutBstr(message, ErrorText(number, object ? object->errorText : "bad error handle"));
    return number;
}

// Version: the stand-in's own version numbers.
namespace
{
    struct Version : Object
    {
    };

    struct License : Object
    {
    };

    const int VERSION_MAJOR = 1;
    const int VERSION_MINOR = 0;
    const int VERSION_REVISION = 1;
    const int VERSION_BUILD = 0;
}

GPS_API int Version_New() { return New<Version>(); }
GPS_API void Version_Delete(int handle) { Delete(handle); }
GPS_API int Version_GetErrHandle(int handle) { return handle; }

GPS_API void Version_GetVersion(int handle, int *major, int *minor, int *revision, int *build)
{
    Do<Version>(handle, [&](Version &) {
        *major = VERSION_MAJOR;
        *minor = VERSION_MINOR;
        *revision = VERSION_REVISION;
        *build = VERSION_BUILD;
    });
}

// License: no key exists, so every key is refused; the library works without one.
GPS_API int License_New() { return New<License>(); }
GPS_API void License_Delete(int handle) { Delete(handle); }
GPS_API int License_GetErrHandle(int handle) { return handle; }

GPS_API void License_SetLicenseKey(int handle, const char16_t *)
{
    Do<License>(handle, [](License &) { throw Failure{ERR_LICENCE, "no licence key is accepted"}; });
}

GPS_API void License_SetGateLicense(int handle, const char16_t *, const char16_t *)
{
    Do<License>(handle, [](License &) { throw Failure{ERR_LICENCE, "no licence key is accepted"}; });
}
