// Stand-in for the native library GpsLibCE: the NMEA half. NmeaParser reads sentences (from Parse
// or from the GPS receiver's port), keeps the newest data of each kind for the Get calls and
// queues events for GetEventData. The receiver is a device, so its stand-in is the port: the path
// named by GPSLIBCE_COM<n>, a terminal or a recorded receiver (a regular file replayed).
#include "position.h"

#include <atomic>
#include <cerrno>
#include <chrono>
#include <cmath>
#include <codecvt>
#include <condition_variable>
#include <cstdio>
#include <cstdlib>
#include <deque>
#include <fcntl.h>
#include <fstream>
#include <locale>
#include <poll.h>
#include <set>
#include <sys/stat.h>
#include <termios.h>
#include <thread>
#include <unistd.h>
#include <vector>

using namespace gpslib;

namespace
{
    // Event types, as NmeaParser's dispatch knows them.
    enum { EV_GENERIC = 1, EV_GPSFIX = 5, EV_SATELLITES = 6, EV_MOVEMENT = 7, EV_QUALITY = 8, EV_COMSTATUS = 9 };

    const double KNOT = 1852.0 / 3600.0;  // metres per second

    struct NmeaSentence : Object
    {
        std::string command;              // "GPGGA"
        std::vector<std::string> fields;  // the data fields after the command
    };

    struct GpsFix : Object
    {
        std::shared_ptr<Position> position;  // none without a latitude and longitude
        int fixType = 0;
        int16_t hour = 0, minute = 0, second = 0, milliSecond = 0;
        int16_t year = 0, month = 0, day = 0;
    };

    struct SatelliteInfo
    {
        int16_t id = 0, elevation = 0, azimuth = 0, snr = 0;
        bool used = false;
    };

    struct Satellite : Object
    {
        SatelliteInfo info;
    };

    struct Satellites : Object
    {
        std::vector<SatelliteInfo> list;
    };

    struct Movement : Object
    {
        double speed = 0;      // knots
        double heading = 0;    // degrees
        double variation = 0;  // degrees, east positive
    };

    struct Quality : Object
    {
        double pdop = 0, hdop = 0, vdop = 0;
    };

    struct ComStatus : Object
    {
        int16_t comPort = 1;
        int baudRate = 4800;
        bool validNmea = false;
        bool validFix = false;
    };

    // The newest data of one kind, and how far the Get call of that kind has taken it.
    template <class T>
    struct Latest
    {
        std::shared_ptr<T> data;
        uint64_t arrived = 0;
        uint64_t taken = 0;
    };

    std::condition_variable_any &Arrived()
    {
        static std::condition_variable_any arrived;
        return arrived;
    }

    struct NmeaParser : Object
    {
        bool checksumMandatory = false;
        bool noEvents = false;
        bool closed = false;
        int16_t gpsDatum = DATUM_WGS_84;
        ComStatus status;
        std::map<int, int> intervals;
        std::map<int, std::chrono::steady_clock::time_point> lastEvents;
        std::deque<std::pair<int, int>> events;  // type, data handle

        int16_t year = 0, month = 0, day = 0;  // from the last RMC
        std::set<int> usedSatellites;          // from the last GSA
        Quality quality;
        std::map<std::string, std::vector<SatelliteInfo>> views;  // GSV groups being read, by talker

        Latest<GpsFix> fix;
        Latest<Satellites> satellites;
        Latest<Movement> movement;
        Latest<Quality> qualities;

        // The port: its descriptor and the thread that reads it.
        int port = -1;
        std::thread reader;
        std::atomic<bool> stopping{false};
        std::mutex sleepLock;
        std::condition_variable sleep;

        ~NmeaParser() override;
    };

    void Queue(NmeaParser &p, int type, std::shared_ptr<Object> data)
    {
        if (p.noEvents || p.closed)
            return;
        auto now = std::chrono::steady_clock::now();
        auto interval = p.intervals.find(type);
        auto last = p.lastEvents.find(type);
        if (interval != p.intervals.end() && last != p.lastEvents.end() &&
            now - last->second < std::chrono::milliseconds(interval->second))
            return;
        p.lastEvents[type] = now;
        p.events.emplace_back(type, NewHandle(std::move(data)));
    }

    template <class T>
    void Keep(Latest<T> &latest, const T &data)
    {
        latest.data = std::make_shared<T>(data);
        latest.arrived++;
    }

    void StatusChanged(NmeaParser &p)
    {
        Queue(p, EV_COMSTATUS, std::make_shared<ComStatus>(p.status));
    }

    double Number(const std::string &field)
    {
        return field.empty() ? 0.0 : std::atof(field.c_str());
    }

    const std::string &Field(const NmeaSentence &s, size_t i)
    {
        static const std::string empty;
        return i < s.fields.size() ? s.fields[i] : empty;
    }

    // ddmm.mmmm (or dddmm.mmmm) and its hemisphere, as signed degrees.
    bool Coordinate(const std::string &value, const std::string &hemisphere, double &degrees)
    {
        if (value.empty() || hemisphere.empty())
            return false;
        double v = Number(value);
        double whole = std::floor(v / 100.0);
        degrees = whole + (v - whole * 100.0) / 60.0;
        if (hemisphere == "S" || hemisphere == "W")
            degrees = -degrees;
        return true;
    }

    void Time(const std::string &field, GpsFix &fix)
    {
        if (field.size() < 6)
            return;
        fix.hour = static_cast<int16_t>(std::atoi(field.substr(0, 2).c_str()));
        fix.minute = static_cast<int16_t>(std::atoi(field.substr(2, 2).c_str()));
        double seconds = Number(field.substr(4));
        fix.second = static_cast<int16_t>(std::floor(seconds));
        fix.milliSecond = static_cast<int16_t>(std::lround((seconds - fix.second) * 1000.0));
    }

    // A fix of the position in the fields from first on, converted into the parser's datum.
    void Fix(NmeaParser &p, const NmeaSentence &s, size_t first, const std::string &time, int fixType, double altitude)
    {
        GpsFix fix;
        Time(time, fix);
        fix.year = p.year;
        fix.month = p.month;
        fix.day = p.day;
        fix.fixType = fixType;
        double latitude, longitude;
        if (Coordinate(Field(s, first), Field(s, first + 1), latitude) &&
            Coordinate(Field(s, first + 2), Field(s, first + 3), longitude))
        {
            auto position = std::make_shared<Position>();
            SetLatitude(*position, latitude);
            SetLongitude(*position, longitude);
            position->altitude = altitude;
            ToDatum(*position, p.gpsDatum, nullptr, position->latitude, position->longitude);
            position->datum = p.gpsDatum;
            fix.position = position;
        }
        Keep(p.fix, fix);
        Queue(p, EV_GPSFIX, std::make_shared<GpsFix>(fix));
        if (p.status.validFix != (fixType > 0))
        {
            p.status.validFix = fixType > 0;
            StatusChanged(p);
        }
    }

    void Move(NmeaParser &p, double knots, double heading, double variation)
    {
        Movement movement;
        movement.speed = knots;
        movement.heading = heading;
        movement.variation = variation;
        Keep(p.movement, movement);
        Queue(p, EV_MOVEMENT, std::make_shared<Movement>(movement));
    }

    // "$TTSSS,f1,...*hh" as command and fields, the checksum checked.
    NmeaSentence Read(const std::string &text, bool checksumMandatory)
    {
        size_t begin = text.find_first_not_of(" \t\r\n");
        size_t end = text.find_last_not_of(" \t\r\n");
        if (begin == std::string::npos || text[begin] != '$')
            throw Failure{ERR_SENTENCE, "a sentence starts with '$'"};
        std::string body = text.substr(begin + 1, end - begin);
        size_t star = body.find('*');
        if (star != std::string::npos)
        {
            unsigned sum = 0;
            for (size_t i = 0; i < star; ++i)
                sum ^= static_cast<unsigned char>(body[i]);
            std::string given = body.substr(star + 1);
            char *rest = nullptr;
            unsigned long value = std::strtoul(given.c_str(), &rest, 16);
            if (given.size() != 2 || *rest != 0 || value != sum)
                throw Failure{ERR_SENTENCE, "wrong checksum"};
            body = body.substr(0, star);
        }
        else if (checksumMandatory)
        {
            throw Failure{ERR_SENTENCE, "no checksum"};
        }

        NmeaSentence sentence;
        size_t comma = body.find(',');
        sentence.command = body.substr(0, comma);
        if (sentence.command.empty())
            throw Failure{ERR_SENTENCE, "no command"};
        while (comma != std::string::npos)
        {
            size_t next = body.find(',', comma + 1);
            sentence.fields.push_back(body.substr(comma + 1, next == std::string::npos ? std::string::npos : next - comma - 1));
            comma = next;
        }
        return sentence;
    }

    // One sentence into the parser's data and events.
    void Accept(NmeaParser &p, const std::string &text)
    {
        NmeaSentence s = Read(text, p.checksumMandatory);
        Queue(p, EV_GENERIC, std::make_shared<NmeaSentence>(s));
        if (!p.status.validNmea)
        {
            p.status.validNmea = true;
            StatusChanged(p);
        }

        std::string talker = s.command.size() > 3 ? s.command.substr(0, s.command.size() - 3) : "";
        std::string type = s.command.size() >= 3 ? s.command.substr(s.command.size() - 3) : s.command;
        if (type == "GGA")
        {
            if (!Field(s, 7).empty())
            {
                p.quality.hdop = Number(Field(s, 7));
                Keep(p.qualities, p.quality);
            }
            Fix(p, s, 1, Field(s, 0), std::atoi(Field(s, 5).c_str()), Number(Field(s, 8)));
        }
        else if (type == "RMC")
        {
            const std::string &date = Field(s, 8);
            if (date.size() == 6)
            {
                p.day = static_cast<int16_t>(std::atoi(date.substr(0, 2).c_str()));
                p.month = static_cast<int16_t>(std::atoi(date.substr(2, 2).c_str()));
                int yy = std::atoi(date.substr(4, 2).c_str());
                p.year = static_cast<int16_t>(yy < 80 ? 2000 + yy : 1900 + yy);
            }
            Fix(p, s, 2, Field(s, 0), Field(s, 1) == "A" ? 1 : 0, 0);
            double variation = Number(Field(s, 9));
            Move(p, Number(Field(s, 6)), Number(Field(s, 7)), Field(s, 10) == "W" ? -variation : variation);
        }
        else if (type == "GLL")
        {
            Fix(p, s, 0, Field(s, 4), Field(s, 5) == "A" ? 1 : 0, 0);
        }
        else if (type == "VTG")
        {
            // The variation is the difference of the true and magnetic courses, when both are given.
            double variation = (!Field(s, 0).empty() && !Field(s, 2).empty()) ? Number(Field(s, 0)) - Number(Field(s, 2)) : 0;
            Move(p, Number(Field(s, 4)), Number(Field(s, 0)), variation);
        }
        else if (type == "GSA")
        {
            p.usedSatellites.clear();
            for (size_t i = 2; i < 14; ++i)
                if (!Field(s, i).empty())
                    p.usedSatellites.insert(std::atoi(Field(s, i).c_str()));
            p.quality.pdop = Number(Field(s, 14));
            p.quality.hdop = Number(Field(s, 15));
            p.quality.vdop = Number(Field(s, 16));
            Keep(p.qualities, p.quality);
            Queue(p, EV_QUALITY, std::make_shared<Quality>(p.quality));
        }
        else if (type == "GSV")
        {
            int total = std::atoi(Field(s, 0).c_str()), number = std::atoi(Field(s, 1).c_str());
            std::vector<SatelliteInfo> &view = p.views[talker];
            if (number <= 1)
                view.clear();
            for (size_t i = 3; i < s.fields.size() && !Field(s, i).empty(); i += 4)
            {
                SatelliteInfo info;
                info.id = static_cast<int16_t>(std::atoi(Field(s, i).c_str()));
                info.elevation = static_cast<int16_t>(std::atoi(Field(s, i + 1).c_str()));
                info.azimuth = static_cast<int16_t>(std::atoi(Field(s, i + 2).c_str()));
                info.snr = static_cast<int16_t>(std::atoi(Field(s, i + 3).c_str()));
                info.used = p.usedSatellites.count(info.id) > 0;
                view.push_back(info);
            }
            if (number >= total)
            {
                Satellites satellites;
                satellites.list = view;
                view.clear();
                Keep(p.satellites, satellites);
                Queue(p, EV_SATELLITES, std::make_shared<Satellites>(satellites));
            }
        }
        Arrived().notify_all();
    }

    // Waits (holding lock) until ready, for timeout ms: -1 forever, 0 not at all.
    template <class F>
    void WaitFor(std::unique_lock<std::recursive_mutex> &lock, int timeout, F ready)
    {
        if (timeout < 0)
            Arrived().wait(lock, ready);
        else if (timeout > 0)
            Arrived().wait_for(lock, std::chrono::milliseconds(timeout), ready);
    }

    // The newest data of one kind that arrived since the last call of that kind, or 0.
    template <class T, class F>
    int Take(int handle, Latest<T> NmeaParser::*slot, int timeout, F fits)
    {
        std::shared_ptr<NmeaParser> parser = std::dynamic_pointer_cast<NmeaParser>(Find(handle));
        std::unique_lock<std::recursive_mutex> lock(Lock());
        if (!parser)
            return 0;
        parser->errorNumber = ERR_NONE;
        Latest<T> &latest = (*parser).*slot;
        auto ready = [&] { return parser->closed || (latest.arrived > latest.taken && fits(*latest.data)); };
        WaitFor(lock, timeout, ready);
        bool found = latest.arrived > latest.taken && fits(*latest.data);
        latest.taken = latest.arrived;
        return found ? NewHandle(std::make_shared<T>(*latest.data)) : 0;
    }

    // Port ////////////////////////////////////////////////////////////////////////////////////

    speed_t Speed(int baudRate)
    {
        switch (baudRate)
        {
        case 1200: return B1200;
        case 2400: return B2400;
        case 9600: return B9600;
        case 19200: return B19200;
        case 38400: return B38400;
        case 57600: return B57600;
        case 115200: return B115200;
        default: return B4800;
        }
    }

    void ReadLine(NmeaParser &p, const std::string &line)
    {
        std::lock_guard<std::recursive_mutex> guard(Lock());
        try
        {
            Accept(p, line);
        }
        catch (const Failure &)
        {
            // A bad sentence from the receiver is passed over, as noise on the line.
        }
    }

    // A recorded receiver: a sentence every 100 ms, from the start again at the end.
    void Replay(NmeaParser *p, std::vector<std::string> lines)
    {
        while (!p->stopping)
        {
            for (const std::string &line : lines)
            {
                std::unique_lock<std::mutex> sleepLock(p->sleepLock);
                if (p->sleep.wait_for(sleepLock, std::chrono::milliseconds(100), [p] { return p->stopping.load(); }))
                    return;
                sleepLock.unlock();
                ReadLine(*p, line);
            }
        }
    }

    void Listen(NmeaParser *p, int fd)
    {
        std::string pending;
        char buffer[256];
        while (!p->stopping)
        {
            pollfd wait = {fd, POLLIN, 0};
            if (poll(&wait, 1, 100) <= 0)
                continue;
            ssize_t n = read(fd, buffer, sizeof(buffer));
            if (n <= 0)
            {
                if (n < 0 && (errno == EAGAIN || errno == EINTR))
                    continue;
                std::unique_lock<std::mutex> sleepLock(p->sleepLock);
                p->sleep.wait_for(sleepLock, std::chrono::milliseconds(100), [p] { return p->stopping.load(); });
                continue;
            }
            pending.append(buffer, n);
            size_t newline;
            while ((newline = pending.find('\n')) != std::string::npos)
            {
                ReadLine(*p, pending.substr(0, newline));
                pending.erase(0, newline + 1);
            }
        }
    }

    // Stops the reader; lock (held once) is let go while it ends.
    void ClosePort(NmeaParser &p, std::unique_lock<std::recursive_mutex> &lock)
    {
        if (!p.reader.joinable())
            return;
        std::thread reader = std::move(p.reader);
        p.stopping = true;
        p.sleep.notify_all();
        lock.unlock();
        reader.join();
        lock.lock();
        close(p.port);
        p.port = -1;
        p.stopping = false;
        StatusChanged(p);
        Arrived().notify_all();
    }

    void OpenPort(NmeaParser &p)
    {
        char name[32];
        std::snprintf(name, sizeof(name), "GPSLIBCE_COM%d", p.status.comPort);
        const char *set = std::getenv(name);
        std::string path = set != nullptr ? set : "/dev/ttyS" + std::to_string(p.status.comPort - 1);

        struct stat info;
        if (stat(path.c_str(), &info) != 0)
            throw Failure{ERR_FILE, "cannot open " + path};
        if (S_ISREG(info.st_mode))
        {
            std::ifstream file(path);
            std::vector<std::string> lines;
            std::string line;
            while (std::getline(file, line))
                if (line.find('$') != std::string::npos)
                    lines.push_back(line);
            if (lines.empty())
                throw Failure{ERR_FILE, path + " holds no sentence"};
            p.port = open(path.c_str(), O_RDONLY);
            if (p.port < 0)
                throw Failure{ERR_FILE, "cannot open " + path};
            p.reader = std::thread(Replay, &p, lines);
        }
        else
        {
            p.port = open(path.c_str(), O_RDWR | O_NOCTTY | O_NONBLOCK);
            if (p.port < 0)
                throw Failure{ERR_FILE, "cannot open " + path};
            termios settings;
            if (tcgetattr(p.port, &settings) == 0)
            {
                cfmakeraw(&settings);
                cfsetispeed(&settings, Speed(p.status.baudRate));
                cfsetospeed(&settings, Speed(p.status.baudRate));
                tcsetattr(p.port, TCSANOW, &settings);
            }
            p.reader = std::thread(Listen, &p, p.port);
        }
        p.status.validNmea = false;
        StatusChanged(p);
    }

    NmeaParser::~NmeaParser()
    {
        if (reader.joinable())
        {
            stopping = true;
            sleep.notify_all();
            reader.join();
            close(port);
        }
        for (auto &event : events)
            Delete(event.second);
    }
}

// NmeaParser ///////////////////////////////////////////////////////////////////////////////////

GPS_API int NmeaParser_New() { return New<NmeaParser>(); }
GPS_API void NmeaParser_Delete(int handle) { Delete(handle); }
GPS_API int NmeaParser_GetErrHandle(int handle) { return handle; }

// Events are always collected for GetEventData; there is no window to post them to.
GPS_API void NmeaParser_SetCallbackHWND(int handle, void *) { Do<NmeaParser>(handle, [](NmeaParser &) {}); }

GPS_API void NmeaParser_Close(int handle)
{
    std::shared_ptr<NmeaParser> parser = std::dynamic_pointer_cast<NmeaParser>(Find(handle));
    std::unique_lock<std::recursive_mutex> lock(Lock());
    if (!parser)
        return;
    ClosePort(*parser, lock);
    parser->closed = true;
    Arrived().notify_all();
}

GPS_API void NmeaParser_Parse(int handle, const char *sentence)
{
    Do<NmeaParser>(handle, [&](NmeaParser &p) { Accept(p, sentence != nullptr ? sentence : ""); });
}

GPS_API void NmeaParser_SetPortEnabled(int handle, int enabled)
{
    std::shared_ptr<NmeaParser> parser = std::dynamic_pointer_cast<NmeaParser>(Find(handle));
    std::unique_lock<std::recursive_mutex> lock(Lock());
    if (!parser)
        return;
    parser->errorNumber = ERR_NONE;
    ClosePort(*parser, lock);
    if (!enabled)
        return;
    try
    {
        OpenPort(*parser);
    }
    catch (const Failure &failure)
    {
        parser->errorNumber = failure.number;
        parser->errorText = failure.text;
    }
    Arrived().notify_all();
}

GPS_API void NmeaParser_SetBaudRate(int handle, int baudRate)
{
    Do<NmeaParser>(handle, [&](NmeaParser &p) {
        if (baudRate <= 0)
            throw Failure{ERR_ARGUMENT, "baud rate " + std::to_string(baudRate)};
        p.status.baudRate = baudRate;
        if (p.port >= 0 && isatty(p.port))
        {
            termios settings;
            if (tcgetattr(p.port, &settings) == 0)
            {
                cfsetispeed(&settings, Speed(baudRate));
                cfsetospeed(&settings, Speed(baudRate));
                tcsetattr(p.port, TCSANOW, &settings);
            }
        }
    });
}

GPS_API void NmeaParser_SetComPort(int handle, int16_t port)
{
    Do<NmeaParser>(handle, [&](NmeaParser &p) {
        if (port <= 0)
            throw Failure{ERR_ARGUMENT, "port " + std::to_string(port)};
        p.status.comPort = port;
    });
}

GPS_API void NmeaParser_SetGpsDatum(int handle, int16_t datum)
{
    Do<NmeaParser>(handle, [&](NmeaParser &p) {
        CheckDatum(datum);
        if (datum == DATUM_CUSTOM)
            throw Failure{ERR_ARGUMENT, "the parser has no custom datum"};
        p.gpsDatum = datum;
    });
}

GPS_API void NmeaParser_SetNoEvents(int handle, int noEvents)
{
    Do<NmeaParser>(handle, [&](NmeaParser &p) { p.noEvents = noEvents != 0; });
}

GPS_API void NmeaParser_SetChecksumMandatory(int handle, int mandatory)
{
    Do<NmeaParser>(handle, [&](NmeaParser &p) { p.checksumMandatory = mandatory != 0; });
}

GPS_API void NmeaParser_EventInterval(int handle, int interval, int type)
{
    Do<NmeaParser>(handle, [&](NmeaParser &p) {
        if (interval < 0)
            throw Failure{ERR_ARGUMENT, "interval " + std::to_string(interval)};
        p.intervals[type] = interval;
    });
}

GPS_API int NmeaParser_GetGpsFix(int handle, int timeout, int16_t fixType)
{
    return Take(handle, &NmeaParser::fix, timeout, [&](const GpsFix &fix) { return fixType == -1 || fix.fixType == fixType; });
}

GPS_API int NmeaParser_GetSatellites(int handle, int timeout)
{
    return Take(handle, &NmeaParser::satellites, timeout, [](const Satellites &) { return true; });
}

GPS_API int NmeaParser_GetMovement(int handle, int timeout)
{
    return Take(handle, &NmeaParser::movement, timeout, [](const Movement &) { return true; });
}

GPS_API int NmeaParser_GetQuality(int handle, int timeout)
{
    return Take(handle, &NmeaParser::qualities, timeout, [](const Quality &) { return true; });
}

GPS_API int NmeaParser_GetComStatus(int handle)
{
    return Call<NmeaParser>(handle, 0, [](NmeaParser &p) { return NewHandle(std::make_shared<ComStatus>(p.status)); });
}

GPS_API void NmeaParser_WriteData(int handle, const char16_t *data, int16_t length)
{
    Do<NmeaParser>(handle, [&](NmeaParser &p) {
        if (p.port < 0)
            throw Failure{ERR_FILE, "the port is closed"};
        std::u16string wide(data, data + std::max<int16_t>(0, length));
        std::string bytes = std::wstring_convert<std::codecvt_utf8_utf16<char16_t>, char16_t>().to_bytes(wide);
        if (write(p.port, bytes.data(), bytes.size()) != static_cast<ssize_t>(bytes.size()))
            throw Failure{ERR_FILE, "cannot write to the port"};
    });
}

// Blocks until an event is queued: its data handle, and its type in *type. 0 after Close.
GPS_API int NmeaParser_GetEventData(int handle, int *type)
{
    std::shared_ptr<NmeaParser> parser = std::dynamic_pointer_cast<NmeaParser>(Find(handle));
    std::unique_lock<std::recursive_mutex> lock(Lock());
    if (!parser)
        return 0;
    Arrived().wait(lock, [&] { return parser->closed || !parser->events.empty(); });
    if (parser->closed)
        return 0;
    std::pair<int, int> event = parser->events.front();
    parser->events.pop_front();
    *type = event.first;
    return event.second;
}

// NmeaSentence /////////////////////////////////////////////////////////////////////////////////

namespace
{
    std::string Joined(const NmeaSentence &s)
    {
        std::string text;
        for (size_t i = 0; i < s.fields.size(); ++i)
            text += (i == 0 ? "" : ",") + s.fields[i];
        return text;
    }

    std::string Full(const NmeaSentence &s)
    {
        std::string body = s.command + (s.fields.empty() ? "" : "," + Joined(s));
        unsigned sum = 0;
        for (char c : body)
            sum ^= static_cast<unsigned char>(c);
        char checksum[4];
        std::snprintf(checksum, sizeof(checksum), "%02X", sum);
        return "$" + body + "*" + checksum;
    }
}

GPS_API int NmeaSentence_New() { return New<NmeaSentence>(); }
GPS_API void NmeaSentence_Delete(int handle) { Delete(handle); }
GPS_API int NmeaSentence_GetErrHandle(int handle) { return handle; }

GPS_API int16_t NmeaSentence_GetFieldCount(int handle)
{
    return Call<NmeaSentence>(handle, int16_t(0), [](NmeaSentence &s) { return static_cast<int16_t>(s.fields.size()); });
}

GPS_API void NmeaSentence_Fields(int handle, int16_t index, char16_t **text)
{
    Do<NmeaSentence>(handle, [&](NmeaSentence &s) {
        if (index < 0 || static_cast<size_t>(index) >= s.fields.size())
            throw Failure{ERR_ARGUMENT, "field " + std::to_string(index)};
        PutBstr(text, s.fields[index]);
    });
}

GPS_API void NmeaSentence_SetField(int handle, int16_t index, const char16_t *text)
{
    Do<NmeaSentence>(handle, [&](NmeaSentence &s) {
        if (index < 0)
            throw Failure{ERR_ARGUMENT, "field " + std::to_string(index)};
        if (static_cast<size_t>(index) >= s.fields.size())
            s.fields.resize(index + 1);
        s.fields[index] = FromUtf16(text);
    });
}

GPS_API void NmeaSentence_GetCommand(int handle, char16_t **text)
{
    Do<NmeaSentence>(handle, [&](NmeaSentence &s) { PutBstr(text, s.command); });
}

GPS_API void NmeaSentence_SetCommand(int handle, const char16_t *text)
{
    Do<NmeaSentence>(handle, [&](NmeaSentence &s) { s.command = FromUtf16(text); });
}

GPS_API void NmeaSentence_GetSentence(int handle, char16_t **text)
{
    Do<NmeaSentence>(handle, [&](NmeaSentence &s) { PutBstr(text, Joined(s)); });
}

GPS_API void NmeaSentence_SetSentence(int handle, const char16_t *text)
{
    Do<NmeaSentence>(handle, [&](NmeaSentence &s) {
        NmeaSentence read = Read("$X," + FromUtf16(text), false);
        s.fields = read.fields;
    });
}

GPS_API void NmeaSentence_GetFullCommand(int handle, char16_t **text)
{
    Do<NmeaSentence>(handle, [&](NmeaSentence &s) { PutBstr(text, Full(s)); });
}

GPS_API void NmeaSentence_SetFullCommand(int handle, const char16_t *text)
{
    Do<NmeaSentence>(handle, [&](NmeaSentence &s) {
        NmeaSentence read = Read(FromUtf16(text), false);
        s.command = read.command;
        s.fields = read.fields;
    });
}

// GpsFix, Satellites, Satellite, Movement, Quality, ComStatus ///////////////////////////////////

GPS_API void GpsFix_Delete(int handle) { Delete(handle); }
GPS_API int GpsFix_GetErrHandle(int handle) { return handle; }
GPS_API int GpsFix_GetPosition(int handle)
{
    return Call<GpsFix>(handle, 0, [](GpsFix &f) { return f.position ? NewHandle(std::make_shared<Position>(*f.position)) : 0; });
}
GPS_API int GpsFix_GetFixType(int handle) { return Call<GpsFix>(handle, 0, [](GpsFix &f) { return f.fixType; }); }
GPS_API int16_t GpsFix_GetHour(int handle) { return Call<GpsFix>(handle, int16_t(0), [](GpsFix &f) { return f.hour; }); }
GPS_API int16_t GpsFix_GetMinute(int handle) { return Call<GpsFix>(handle, int16_t(0), [](GpsFix &f) { return f.minute; }); }
GPS_API int16_t GpsFix_GetSecond(int handle) { return Call<GpsFix>(handle, int16_t(0), [](GpsFix &f) { return f.second; }); }
GPS_API int16_t GpsFix_GetMilliSecond(int handle) { return Call<GpsFix>(handle, int16_t(0), [](GpsFix &f) { return f.milliSecond; }); }
GPS_API int16_t GpsFix_GetYear(int handle) { return Call<GpsFix>(handle, int16_t(0), [](GpsFix &f) { return f.year; }); }
GPS_API int16_t GpsFix_GetMonth(int handle) { return Call<GpsFix>(handle, int16_t(0), [](GpsFix &f) { return f.month; }); }
GPS_API int16_t GpsFix_GetDay(int handle) { return Call<GpsFix>(handle, int16_t(0), [](GpsFix &f) { return f.day; }); }

GPS_API void Satellites_Delete(int handle) { Delete(handle); }
GPS_API int Satellites_GetErrHandle(int handle) { return handle; }
GPS_API int16_t Satellites_GetCount(int handle)
{
    return Call<Satellites>(handle, int16_t(0), [](Satellites &s) { return static_cast<int16_t>(s.list.size()); });
}
GPS_API int Satellites_Item(int handle, int16_t index)
{
    return Call<Satellites>(handle, 0, [&](Satellites &s) {
        if (index < 0 || static_cast<size_t>(index) >= s.list.size())
            throw Failure{ERR_ARGUMENT, "satellite " + std::to_string(index)};
        auto satellite = std::make_shared<Satellite>();
        satellite->info = s.list[index];
        return NewHandle(satellite);
    });
}

GPS_API void Satellite_Delete(int handle) { Delete(handle); }
GPS_API int Satellite_GetErrHandle(int handle) { return handle; }
GPS_API int16_t Satellite_GetID(int handle) { return Call<Satellite>(handle, int16_t(0), [](Satellite &s) { return s.info.id; }); }
GPS_API int16_t Satellite_GetSNR(int handle) { return Call<Satellite>(handle, int16_t(0), [](Satellite &s) { return s.info.snr; }); }
GPS_API int16_t Satellite_GetElevation(int handle) { return Call<Satellite>(handle, int16_t(0), [](Satellite &s) { return s.info.elevation; }); }
GPS_API int16_t Satellite_GetAzimuth(int handle) { return Call<Satellite>(handle, int16_t(0), [](Satellite &s) { return s.info.azimuth; }); }
GPS_API int Satellite_GetUsedForFix(int handle) { return Call<Satellite>(handle, 0, [](Satellite &s) { return s.info.used ? 1 : 0; }); }

GPS_API void Movement_Delete(int handle) { Delete(handle); }
GPS_API int Movement_GetErrHandle(int handle) { return handle; }

// Speed format: 0 knots, 1 km/h, 2 mph, 3 m/s.
GPS_API void Movement_GetSpeed(int handle, int16_t format, double *v)
{
    Do<Movement>(handle, [&](Movement &m) {
        const double factors[] = {1.0, 1.852, 1852.0 / 1609.344, KNOT};
        if (format < 0 || format > 3)
            throw Failure{ERR_ARGUMENT, "unknown speed format " + std::to_string(format)};
        *v = m.speed * factors[format];
    });
}
GPS_API void Movement_GetHeading(int handle, double *v) { Do<Movement>(handle, [&](Movement &m) { *v = m.heading; }); }
GPS_API void Movement_GetMagneticVariation(int handle, double *v) { Do<Movement>(handle, [&](Movement &m) { *v = m.variation; }); }

GPS_API void Quality_Delete(int handle) { Delete(handle); }
GPS_API int Quality_GetErrHandle(int handle) { return handle; }
GPS_API void Quality_GetHDOP(int handle, double *v) { Do<Quality>(handle, [&](Quality &q) { *v = q.hdop; }); }
GPS_API void Quality_GetVDOP(int handle, double *v) { Do<Quality>(handle, [&](Quality &q) { *v = q.vdop; }); }
GPS_API void Quality_GetPDOP(int handle, double *v) { Do<Quality>(handle, [&](Quality &q) { *v = q.pdop; }); }

GPS_API void ComStatus_Delete(int handle) { Delete(handle); }
GPS_API int ComStatus_GetErrHandle(int handle) { return handle; }
GPS_API int ComStatus_GetValidNmea(int handle) { return Call<ComStatus>(handle, 0, [](ComStatus &c) { return c.validNmea ? 1 : 0; }); }
GPS_API int16_t ComStatus_GetComPort(int handle) { return Call<ComStatus>(handle, int16_t(0), [](ComStatus &c) { return c.comPort; }); }
GPS_API int ComStatus_GetBaudRate(int handle) { return Call<ComStatus>(handle, 0, [](ComStatus &c) { return c.baudRate; }); }
GPS_API int ComStatus_GetValidFix(int handle) { return Call<ComStatus>(handle, 0, [](ComStatus &c) { return c.validFix ? 1 : 0; }); }
