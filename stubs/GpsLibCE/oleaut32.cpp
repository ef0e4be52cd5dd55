// Stand-in for oleaut32.dll's SysFreeString: frees the BSTRs GpsLibCE hands out (a 4-byte length
// prefix before the characters, allocated with malloc).
#include <cstdint>
#include <cstdlib>

extern "C" __attribute__((visibility("default"))) int32_t SysFreeString(char16_t *bstr)
{
    if (bstr != nullptr)
        std::free(reinterpret_cast<char *>(bstr) - sizeof(uint32_t));
    return 0;
}
