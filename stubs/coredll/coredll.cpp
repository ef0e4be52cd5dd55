// Stand-in for the Windows CE device API (coredll.dll), which a desktop does not have. Only the
// functions the program calls are here: KernelIoControl, GetDeviceUniqueID, CryptAcquireContext
// and CryptGenRandom. The device id's last byte is never 0x00 or 0x7B, as the licence check
// would then accept an empty licence number.
#include <cerrno>
#include <cstdint>
#include <cstring>
#include <fstream>
#include <string>
#include <sys/random.h>

namespace
{
    const int ERROR_NOT_SUPPORTED = 50;
    const int32_t S_OK = 0;
    const int32_t E_FAIL = static_cast<int32_t>(0x80004005);
    const int32_t E_INVALIDARG = static_cast<int32_t>(0x80070057);
    const uint32_t DEVICE_ID_LENGTH = 20;
    // The only provider this stand-in has; any nonzero value names it.
    const intptr_t PROVIDER_HANDLE = 1;

    uint32_t RotateLeft(uint32_t v, int n)
    {
        return (v << n) | (v >> (32 - n));
    }

    // SHA-1 of data, written into 20 bytes of digest.
    void Sha1(const std::string &data, unsigned char *digest)
    {
        uint32_t h[5] = {0x67452301, 0xEFCDAB89, 0x98BADCFE, 0x10325476, 0xC3D2E1F0};
        std::string msg = data;
        uint64_t bits = static_cast<uint64_t>(data.size()) * 8;
        msg += static_cast<char>(0x80);
        while (msg.size() % 64 != 56)
            msg += static_cast<char>(0);
        for (int i = 7; i >= 0; --i)
            msg += static_cast<char>((bits >> (i * 8)) & 0xFF);

        for (size_t chunk = 0; chunk < msg.size(); chunk += 64)
        {
            uint32_t w[80];
            for (int i = 0; i < 16; ++i)
            {
                const unsigned char *p = reinterpret_cast<const unsigned char *>(&msg[chunk + i * 4]);
                w[i] = (uint32_t(p[0]) << 24) | (uint32_t(p[1]) << 16) | (uint32_t(p[2]) << 8) | uint32_t(p[3]);
            }
            for (int i = 16; i < 80; ++i)
                w[i] = RotateLeft(w[i - 3] ^ w[i - 8] ^ w[i - 14] ^ w[i - 16], 1);

            uint32_t a = h[0], b = h[1], c = h[2], d = h[3], e = h[4];
            for (int i = 0; i < 80; ++i)
            {
                uint32_t f, k;
                if (i < 20) { f = (b & c) | (~b & d); k = 0x5A827999; }
                else if (i < 40) { f = b ^ c ^ d; k = 0x6ED9EBA1; }
                else if (i < 60) { f = (b & c) | (b & d) | (c & d); k = 0x8F1BBCDC; }
                else { f = b ^ c ^ d; k = 0xCA62C1D6; }
                uint32_t t = RotateLeft(a, 5) + f + e + k + w[i];
                e = d; d = c; c = RotateLeft(b, 30); b = a; a = t;
            }
            h[0] += a; h[1] += b; h[2] += c; h[3] += d; h[4] += e;
        }
        for (int i = 0; i < 5; ++i)
            for (int j = 0; j < 4; ++j)
                digest[i * 4 + j] = static_cast<unsigned char>(h[i] >> (24 - j * 8));
    }
}

extern "C"
{
    // No kernel I/O control is supported on a desktop: answers FALSE with ERROR_NOT_SUPPORTED.
    int32_t KernelIoControl(int32_t, void *, int32_t, void *, int32_t, int32_t *bytesReturned)
    {
        if (bytesReturned != nullptr)
            *bytesReturned = 0;
        errno = ERROR_NOT_SUPPORTED;
        return 0;
    }

    // The device's id for one application: the SHA-1 of this machine's id and the application
    // data, so each application sees its own 20 bytes that stay the same on this machine. A last
    // byte of 0x00 or 0x7B has its high bit set, so no empty licence number can pass.
    int32_t GetDeviceUniqueID(const unsigned char *appData, int32_t appDataLength, int32_t,
                              unsigned char *deviceId, uint32_t *deviceIdLength)
    {
        if (deviceIdLength != nullptr)
            *deviceIdLength = 0;
        if (appData == nullptr || appDataLength <= 0 || deviceId == nullptr || deviceIdLength == nullptr)
            return E_INVALIDARG;

        std::ifstream file("/etc/machine-id");
        std::string machineId;
        if (!std::getline(file, machineId) || machineId.empty())
            return E_FAIL;

        Sha1(machineId + std::string(reinterpret_cast<const char *>(appData), appDataLength), deviceId);
        if (deviceId[DEVICE_ID_LENGTH - 1] == 0x00 || deviceId[DEVICE_ID_LENGTH - 1] == 0x7B)
            deviceId[DEVICE_ID_LENGTH - 1] ^= 0x80;
        *deviceIdLength = DEVICE_ID_LENGTH;
        return S_OK;
    }

    int32_t CryptAcquireContext(intptr_t *provider, const char16_t *, const char16_t *, uint32_t, uint32_t)
    {
        if (provider == nullptr)
            return 0;
        *provider = PROVIDER_HANDLE;
        return 1;
    }

    // Fills the buffer from the system's random source.
    int32_t CryptGenRandom(intptr_t provider, int32_t length, unsigned char *buffer)
    {
        if (provider != PROVIDER_HANDLE || length < 0 || (length > 0 && buffer == nullptr))
            return 0;
        int32_t done = 0;
        while (done < length)
        {
            ssize_t n = getrandom(buffer + done, length - done, 0);
            if (n < 0)
            {
                if (errno == EINTR)
                    continue;
                return 0;
            }
            done += static_cast<int32_t>(n);
        }
        return 1;
    }
}
