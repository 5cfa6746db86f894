// Stand-in for DRReportCWrapper, the native report library that DRReportDNC calls and that can't be
// had here. It exports every entry point DRReportDNC declares (cdecl, UTF-16 strings) and does the
// work for real: a report is a tree of entries held in memory, each with a persistent id, a type,
// an ordered list of children, an ordered list of step children and a typed property list; it is
// written to and read from a file of its own layout, optionally zlib-compressed.
//
// File layout: bytes 0-7 the magic, byte 8 the version (3; 2 for the read-only legacy entry
// points), byte 9 flags (1: compressed), then the body, or its uncompressed length (8 bytes) and
// the body compressed with zlib.
#include <zlib.h>

#include <cstdint>
#include <cstdio>
#include <cstring>
#include <ctime>
#include <fstream>
#include <map>
#include <memory>
#include <string>
#include <sys/stat.h>
#include <unordered_map>
#include <vector>

#define EXPORT extern "C" __attribute__((visibility("default")))

namespace {

const int32_t OK = 0;
const int32_t E_INVALID = -1;
const int32_t E_FORMAT = -2;
const int32_t E_IO = -3;
const int32_t E_EXISTS = -4;
const int32_t E_READONLY = -5;
const int32_t E_NOTFOUND = -108;

// NodeType values
const int32_t TypeSession = 1;
const int32_t TypeDirectory = 2;
const int32_t TypeFile = 3;

// PropertyType values, held in a tag's top four bits
const int TByte = 1, TUint32 = 2, TUint64 = 3, TDateTime = 4, TString = 5, TBinary = 6;

const uint16_t TagSize = 0x3003;
const uint16_t TagFlags = 0x2004;
const uint16_t TagPercentRead = 0x1005;

// EItemProperties: Folder, and the repairable conditions
const uint32_t FlagFolder = 0x2;
const uint32_t RepairableFlags = 0x1 | 0x10 | 0x10000 | 0x20000 | 0x100000 | 0x200000 | 0x400000;

const char Magic[8] = {'D', 'R', 'R', 'E', 'P', 'O', 'R', 'T'};
const uint8_t VersionCurrent = 3;
const uint8_t VersionLegacy = 2;
const uint8_t FileCompressed = 1;

const int MaxText = 128;

typedef std::vector<uint8_t> Bytes;
typedef std::map<uint16_t, Bytes> PropList;

struct CreateParams
{
    char16_t Customer[MaxText];
    char16_t JobName[MaxText];
    char16_t DriveName[MaxText];
    char16_t VolumeName[MaxText];
    char16_t ApplicationName[MaxText];
    uint32_t AppFlags;
    int32_t HoursOffsetFromUTC;
    uint8_t AppVersionMajor;
    uint8_t AppVersionMinor;
    uint8_t AppVersionBuild;
    uint8_t AppVersionResourceVersion;
};

struct ReportHeader
{
    uint32_t Size;
    char16_t Customer[MaxText];
    char16_t JobName[MaxText];
    char16_t DriveName[MaxText];
    char16_t VolumeName[MaxText];
    char16_t ApplicationName[MaxText];
    int64_t Created;
    uint64_t LastMod;
    uint64_t FileSize;
    uint64_t EntryCount;
    uint64_t TotalFiles;
    uint64_t TotalDirectories;
    uint64_t TotalSessions;
    uint64_t TotalBytes;
    uint64_t TotalGoodFiles;
    uint64_t TotalGoodBytes;
    uint64_t TotalErrorFiles;
    uint64_t TotalErrorBytes;
    uint64_t TotalIOErrFiles;
    uint64_t TotalIOErrBytes;
    uint64_t LargestFileSize;
    uint32_t AppFlags;
    int32_t HoursOffsetFromUTC;
    uint8_t AppVersionMajor;
    uint8_t AppVersionMinor;
    uint8_t AppVersionBuild;
    uint8_t AppVersionResourceVersion;
};

struct ProgressCBs
{
    void (*Begin)();
    void (*Update)(uint8_t);
    void (*End)();
};

// One entry of the tree. Its children (list 0) and step children (list 1) are singly linked.
struct Entry
{
    uint64_t id = 0;
    int32_t type = 0; // 0: Directory or File, by the Folder flag
    PropList props;
    Entry* parent = nullptr;
    Entry* next = nullptr;
    Entry* first[2] = {nullptr, nullptr};
};

struct Report
{
    std::string path;
    bool readOnly = false;
    uint8_t version = VersionCurrent;
    bool compressed = false;
    CreateParams params = {};
    int64_t created = 0;
    uint64_t lastMod = 0;
    uint64_t nextId = 1;
    Entry root;
    std::unordered_map<uint64_t, std::unique_ptr<Entry>> entries;
    int openEntries = 0;
};

// A handle on one entry, with the entry's property list as it stands in this edit.
struct Node
{
    Report* report;
    Entry* entry;
    PropList props;
};

struct PropEnum
{
    std::vector<uint16_t> ids;
    size_t pos = 0;
    bool started = false;
};

typedef std::vector<uint32_t> ArrayProp;
typedef std::vector<std::unique_ptr<PropList>> ObjectList;

int PropType(uint16_t tag)
{
    return tag >> 12;
}

int32_t EntryType(const Entry* e)
{
    if (e->type != 0)
        return e->type;
    auto it = e->props.find(TagFlags);
    uint32_t flags = 0;
    if (it != e->props.end() && it->second.size() == 4)
        memcpy(&flags, it->second.data(), 4);
    return (flags & FlagFolder) ? TypeDirectory : TypeFile;
}

int64_t FileTimeNow()
{
    timespec ts;
    clock_gettime(CLOCK_REALTIME, &ts);
    return (int64_t)ts.tv_sec * 10000000 + ts.tv_nsec / 100 + 116444736000000000LL;
}

std::string ToUtf8(const char16_t* s)
{
    std::string out;
    if (!s)
        return out;
    for (size_t i = 0; s[i]; i++)
    {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[i + 1] - 0xDC00);
            i++;
        }
        if (c < 0x80)
            out += (char)c;
        else if (c < 0x800)
        {
            out += (char)(0xC0 | (c >> 6));
            out += (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            out += (char)(0xE0 | (c >> 12));
            out += (char)(0x80 | ((c >> 6) & 0x3F));
            out += (char)(0x80 | (c & 0x3F));
        }
        else
        {
            out += (char)(0xF0 | (c >> 18));
            out += (char)(0x80 | ((c >> 12) & 0x3F));
            out += (char)(0x80 | ((c >> 6) & 0x3F));
            out += (char)(0x80 | (c & 0x3F));
        }
    }
    return out;
}

std::string JoinPath(const char16_t* dir, const char16_t* name)
{
    std::string d = ToUtf8(dir);
    std::string n = ToUtf8(name);
    if (d.empty())
        return n;
    return d.back() == '/' ? d + n : d + "/" + n;
}

bool FileExists(const std::string& path)
{
    struct stat st;
    return stat(path.c_str(), &st) == 0;
}

// ---- byte writing and reading ----

template <typename T> void Put(Bytes& out, T value)
{
    const uint8_t* p = (const uint8_t*)&value;
    out.insert(out.end(), p, p + sizeof(T));
}

void PutBytes(Bytes& out, const Bytes& data)
{
    Put<uint32_t>(out, (uint32_t)data.size());
    out.insert(out.end(), data.begin(), data.end());
}

struct Reader
{
    const uint8_t* p;
    size_t left;
    bool ok = true;

    template <typename T> T Get()
    {
        T value = T();
        if (left < sizeof(T))
        {
            ok = false;
            return value;
        }
        memcpy(&value, p, sizeof(T));
        p += sizeof(T);
        left -= sizeof(T);
        return value;
    }

    Bytes GetBytes()
    {
        uint32_t n = Get<uint32_t>();
        if (!ok || left < n)
        {
            ok = false;
            return Bytes();
        }
        Bytes b(p, p + n);
        p += n;
        left -= n;
        return b;
    }
};

void PutPropList(Bytes& out, const PropList& props)
{
    Put<uint16_t>(out, (uint16_t)props.size());
    for (auto& kv : props)
    {
        Put<uint16_t>(out, kv.first);
        PutBytes(out, kv.second);
    }
}

bool GetPropList(Reader& r, PropList& props)
{
    uint16_t n = r.Get<uint16_t>();
    for (uint16_t i = 0; i < n && r.ok; i++)
    {
        uint16_t tag = r.Get<uint16_t>();
        props[tag] = r.GetBytes();
    }
    return r.ok;
}

void PutEntry(Bytes& out, const Entry* e)
{
    Put<uint64_t>(out, e->id);
    Put<int32_t>(out, e->type);
    PutPropList(out, e->props);
    for (int list = 0; list < 2; list++)
    {
        uint32_t count = 0;
        for (Entry* c = e->first[list]; c; c = c->next)
            count++;
        Put<uint32_t>(out, count);
        for (Entry* c = e->first[list]; c; c = c->next)
            PutEntry(out, c);
    }
}

bool GetEntry(Reader& r, Report* rep, Entry* e)
{
    e->id = r.Get<uint64_t>();
    e->type = r.Get<int32_t>();
    if (!GetPropList(r, e->props))
        return false;
    for (int list = 0; list < 2; list++)
    {
        uint32_t count = r.Get<uint32_t>();
        Entry* last = nullptr;
        for (uint32_t i = 0; i < count && r.ok; i++)
        {
            auto child = std::make_unique<Entry>();
            Entry* c = child.get();
            c->parent = e;
            if (!GetEntry(r, rep, c) || c->id == 0 || rep->entries.count(c->id))
                return false;
            (last ? last->next : e->first[list]) = c;
            last = c;
            rep->entries[c->id] = std::move(child);
        }
    }
    return r.ok;
}

// ---- compressed blobs of list properties: a flag byte, then the data or its zlib form ----

Bytes PackBlob(const Bytes& raw, bool compress)
{
    Bytes out;
    if (!compress)
    {
        out.push_back(0);
        out.insert(out.end(), raw.begin(), raw.end());
        return out;
    }
    uLongf size = compressBound(raw.size());
    Bytes z(size);
    compress2(z.data(), &size, raw.data(), raw.size(), Z_BEST_COMPRESSION);
    out.push_back(1);
    Put<uint32_t>(out, (uint32_t)raw.size());
    out.insert(out.end(), z.begin(), z.begin() + size);
    return out;
}

bool UnpackBlob(const Bytes& blob, Bytes& raw)
{
    if (blob.empty())
        return false;
    if (blob[0] == 0)
    {
        raw.assign(blob.begin() + 1, blob.end());
        return true;
    }
    if (blob[0] != 1 || blob.size() < 5)
        return false;
    uint32_t rawSize;
    memcpy(&rawSize, blob.data() + 1, 4);
    raw.resize(rawSize);
    uLongf size = rawSize;
    return uncompress(raw.data(), &size, blob.data() + 5, blob.size() - 5) == Z_OK && size == rawSize;
}

// ---- report files ----

Bytes Body(Report* rep)
{
    Bytes body;
    const uint8_t* p = (const uint8_t*)&rep->params;
    body.insert(body.end(), p, p + sizeof(CreateParams));
    Put<int64_t>(body, rep->created);
    Put<uint64_t>(body, rep->lastMod);
    Put<uint64_t>(body, rep->nextId);
    PutEntry(body, &rep->root);
    return body;
}

bool Deflate(const Bytes& in, Bytes& out, const ProgressCBs* cbs)
{
    z_stream zs = {};
    if (deflateInit(&zs, Z_BEST_COMPRESSION) != Z_OK)
        return false;
    const size_t chunk = 64 * 1024;
    Bytes buffer(chunk);
    size_t done = 0;
    int lastPercent = -1;
    int flush;
    do
    {
        size_t n = std::min(chunk, in.size() - done);
        zs.next_in = (Bytef*)in.data() + done;
        zs.avail_in = (uInt)n;
        done += n;
        flush = done == in.size() ? Z_FINISH : Z_NO_FLUSH;
        do
        {
            zs.next_out = buffer.data();
            zs.avail_out = (uInt)chunk;
            deflate(&zs, flush);
            out.insert(out.end(), buffer.begin(), buffer.begin() + (chunk - zs.avail_out));
        } while (zs.avail_out == 0);
        int percent = in.empty() ? 100 : (int)(done * 100 / in.size());
        if (cbs && cbs->Update && percent > lastPercent)
            cbs->Update((uint8_t)percent);
        lastPercent = percent;
    } while (flush != Z_FINISH);
    deflateEnd(&zs);
    return true;
}

int32_t WriteFile(Report* rep, const ProgressCBs* cbs = nullptr)
{
    rep->lastMod = (uint64_t)FileTimeNow();
    Bytes body = Body(rep);
    Bytes file(Magic, Magic + 8);
    file.push_back(rep->version);
    file.push_back(rep->compressed ? FileCompressed : 0);
    if (rep->compressed)
    {
        Put<uint64_t>(file, body.size());
        if (!Deflate(body, file, cbs))
            return E_IO;
    }
    else
        file.insert(file.end(), body.begin(), body.end());
    std::ofstream f(rep->path, std::ios::binary | std::ios::trunc);
    if (!f)
        return E_IO;
    f.write((const char*)file.data(), file.size());
    return f.good() ? OK : E_IO;
}

int32_t ReadFile(const std::string& path, uint8_t version, bool readOnly, Report** out)
{
    std::ifstream f(path, std::ios::binary);
    if (!f)
        return E_NOTFOUND;
    Bytes file((std::istreambuf_iterator<char>(f)), std::istreambuf_iterator<char>());
    if (file.size() < 10 || memcmp(file.data(), Magic, 8) != 0 || file[8] != version)
        return E_FORMAT;
    auto rep = std::make_unique<Report>();
    rep->path = path;
    rep->readOnly = readOnly;
    rep->version = version;
    rep->compressed = (file[9] & FileCompressed) != 0;
    Bytes body;
    if (rep->compressed)
    {
        if (file.size() < 18)
            return E_FORMAT;
        uint64_t rawSize;
        memcpy(&rawSize, file.data() + 10, 8);
        body.resize(rawSize);
        uLongf size = rawSize;
        if (uncompress(body.data(), &size, file.data() + 18, file.size() - 18) != Z_OK || size != rawSize)
            return E_FORMAT;
    }
    else
        body.assign(file.begin() + 10, file.end());
    if (body.size() < sizeof(CreateParams))
        return E_FORMAT;
    memcpy(&rep->params, body.data(), sizeof(CreateParams));
    Reader r{body.data() + sizeof(CreateParams), body.size() - sizeof(CreateParams)};
    rep->created = r.Get<int64_t>();
    rep->lastMod = r.Get<uint64_t>();
    rep->nextId = r.Get<uint64_t>();
    if (!r.ok || !GetEntry(r, rep.get(), &rep->root))
        return E_FORMAT;
    *out = rep.release();
    return OK;
}

uint64_t FileSize(const std::string& path)
{
    struct stat st;
    return stat(path.c_str(), &st) == 0 ? (uint64_t)st.st_size : 0;
}

template <typename T> T PropValue(const PropList& props, uint16_t tag)
{
    T value = T();
    auto it = props.find(tag);
    if (it != props.end() && it->second.size() == sizeof(T))
        memcpy(&value, it->second.data(), sizeof(T));
    return value;
}

int32_t HeaderInfo(Report* rep, ReportHeader* h)
{
    if (!rep || !h)
        return E_INVALID;
    memset(h, 0, sizeof(*h));
    h->Size = sizeof(ReportHeader);
    memcpy(h->Customer, rep->params.Customer, sizeof(h->Customer));
    memcpy(h->JobName, rep->params.JobName, sizeof(h->JobName));
    memcpy(h->DriveName, rep->params.DriveName, sizeof(h->DriveName));
    memcpy(h->VolumeName, rep->params.VolumeName, sizeof(h->VolumeName));
    memcpy(h->ApplicationName, rep->params.ApplicationName, sizeof(h->ApplicationName));
    h->AppFlags = rep->params.AppFlags;
    h->HoursOffsetFromUTC = rep->params.HoursOffsetFromUTC;
    h->AppVersionMajor = rep->params.AppVersionMajor;
    h->AppVersionMinor = rep->params.AppVersionMinor;
    h->AppVersionBuild = rep->params.AppVersionBuild;
    h->AppVersionResourceVersion = rep->params.AppVersionResourceVersion;
    h->Created = rep->created;
    h->LastMod = rep->lastMod;
    h->FileSize = FileSize(rep->path);
    h->EntryCount = rep->entries.size();
    for (auto& kv : rep->entries)
    {
        const Entry* e = kv.second.get();
        int32_t type = EntryType(e);
        if (type == TypeSession)
            h->TotalSessions++;
        else if (type == TypeDirectory)
            h->TotalDirectories++;
        else
        {
            uint64_t size = PropValue<uint64_t>(e->props, TagSize);
            bool hasPercent = e->props.count(TagPercentRead) != 0;
            uint8_t percent = PropValue<uint8_t>(e->props, TagPercentRead);
            uint32_t flags = PropValue<uint32_t>(e->props, TagFlags);
            h->TotalFiles++;
            h->TotalBytes += size;
            if (size > h->LargestFileSize)
                h->LargestFileSize = size;
            // classed as the text report's totals are: I/O error, then repaired, then good
            if (hasPercent && percent < 100)
            {
                h->TotalIOErrFiles++;
                h->TotalIOErrBytes += size;
                h->TotalErrorFiles++;
                h->TotalErrorBytes += size;
            }
            else if (flags & RepairableFlags)
            {
                h->TotalErrorFiles++;
                h->TotalErrorBytes += size;
            }
            else if (hasPercent && percent == 100)
            {
                h->TotalGoodFiles++;
                h->TotalGoodBytes += size;
            }
        }
    }
    return OK;
}

// ---- tree walking ----

Node* NewNode(Report* rep, Entry* e)
{
    return new Node{rep, e, e->props};
}

Entry* ParentEntry(Report* rep, void* parent)
{
    return parent ? ((Node*)parent)->entry : &rep->root;
}

int32_t FirstOf(Report* rep, void* parent, int list, void** out)
{
    if (!rep || !out)
        return E_INVALID;
    Entry* e = ParentEntry(rep, parent)->first[list];
    if (!e)
        return E_NOTFOUND;
    *out = NewNode(rep, e);
    return OK;
}

// A legacy report's top level is one list: the top's step children (its sessions), then its children.
Entry* NextEntry(Report* rep, Entry* e, bool legacy)
{
    if (!legacy || e->next || e->parent != &rep->root)
        return e->next;
    for (Entry* s = rep->root.first[1]; s; s = s->next)
        if (s == e)
            return rep->root.first[0];
    return nullptr;
}

int32_t NextOf(Report* rep, void* node, void** out, bool legacy = false)
{
    if (!rep || !node || !out)
        return E_INVALID;
    Entry* next = NextEntry(rep, ((Node*)node)->entry, legacy);
    if (!next)
        return E_NOTFOUND;
    *out = NewNode(rep, next);
    return OK;
}

int32_t MoveInPlace(Report* rep, void* node, bool legacy = false)
{
    if (!rep || !node)
        return E_INVALID;
    Node* n = (Node*)node;
    Entry* next = NextEntry(rep, n->entry, legacy);
    if (!next)
        return E_NOTFOUND;
    n->entry = next;
    n->props = n->entry->props;
    return OK;
}

int32_t OpenById(Report* rep, uint64_t id, void** out)
{
    if (!rep || !out)
        return E_INVALID;
    auto it = rep->entries.find(id);
    if (it == rep->entries.end())
        return E_NOTFOUND;
    *out = NewNode(rep, it->second.get());
    return OK;
}

Entry* AddEntry(Report* rep, Entry* parent, int list, Entry* previous, int32_t type)
{
    auto owned = std::make_unique<Entry>();
    Entry* e = owned.get();
    e->id = rep->nextId++;
    e->type = type;
    e->parent = parent;
    Entry** link = previous ? &previous->next : &parent->first[list];
    e->next = *link;
    *link = e;
    rep->entries[e->id] = std::move(owned);
    return e;
}

int32_t Compress(Report* rep, const ProgressCBs* cbs)
{
    if (!rep)
        return E_INVALID;
    if (rep->readOnly)
        return E_READONLY;
    if (cbs && cbs->Begin)
        cbs->Begin();
    bool was = rep->compressed;
    rep->compressed = true;
    int32_t result = WriteFile(rep, cbs);
    if (result != OK)
        rep->compressed = was;
    if (cbs && cbs->End)
        cbs->End();
    return result;
}

int32_t Delete(const char16_t* dir, const char16_t* name)
{
    return remove(JoinPath(dir, name).c_str()) == 0 ? OK : E_NOTFOUND;
}

int32_t CurrentSize(Report* rep, uint64_t* size)
{
    if (!rep || !size)
        return E_INVALID;
    *size = FileSize(rep->path);
    return OK;
}

// ---- property lists ----

const Bytes* Find(const PropList* props, uint16_t tag)
{
    if (!props)
        return nullptr;
    auto it = props->find(tag);
    return it == props->end() ? nullptr : &it->second;
}

template <typename T> int32_t GetValue(const PropList* props, uint16_t tag, int type, T* value)
{
    if (!props || !value)
        return E_INVALID;
    const Bytes* b = Find(props, tag);
    if (!b)
        return E_NOTFOUND;
    if (PropType(tag) != type || b->size() != sizeof(T))
        return E_INVALID;
    memcpy(value, b->data(), sizeof(T));
    return OK;
}

int32_t SetBytes(PropList* props, uint16_t tag, int type, const void* data, size_t size)
{
    if (!props || PropType(tag) != type || size > 0xFFFF || (size && !data))
        return E_INVALID;
    const uint8_t* p = (const uint8_t*)data;
    (*props)[tag] = Bytes(p, p + size);
    return OK;
}

int32_t GetString(const PropList* props, uint16_t tag, char16_t* buffer, int32_t maxChars)
{
    if (!props || !buffer || maxChars <= 0)
        return E_INVALID;
    const Bytes* b = Find(props, tag);
    if (!b)
        return E_NOTFOUND;
    if (PropType(tag) != TString)
        return E_INVALID;
    size_t n = std::min(b->size() / 2, (size_t)maxChars - 1);
    memcpy(buffer, b->data(), n * 2);
    buffer[n] = 0;
    return OK;
}

int32_t GetBinary(const PropList* props, uint16_t tag, uint8_t* buffer, int32_t maxCount)
{
    if (!props || !buffer || maxCount < 0)
        return E_INVALID;
    const Bytes* b = Find(props, tag);
    if (!b)
        return E_NOTFOUND;
    if (PropType(tag) != TBinary)
        return E_INVALID;
    memcpy(buffer, b->data(), std::min(b->size(), (size_t)maxCount));
    return OK;
}

// The legacy entry points answer every tag: a missing one reads as zero or empty.
template <typename T> int32_t LegacyValue(void* node, uint16_t tag, int type, T* value)
{
    if (!node || !value)
        return E_INVALID;
    PropList* props = &((Node*)node)->props;
    if (!Find(props, tag))
    {
        *value = T();
        return OK;
    }
    return GetValue(props, tag, type, value);
}

} // namespace

// ===================== IReport =====================

EXPORT int32_t IReport_Create(const char16_t* baseDir, const char16_t* baseFileName, const CreateParams* params,
                              int32_t overwriteExisting, void** reportHandle)
{
    if (!reportHandle || !baseFileName)
        return E_INVALID;
    *reportHandle = nullptr;
    std::string path = JoinPath(baseDir, baseFileName);
    if (!overwriteExisting && FileExists(path))
        return E_EXISTS;
    auto rep = std::make_unique<Report>();
    rep->path = path;
    if (params)
        rep->params = *params;
    rep->created = FileTimeNow();
    int32_t result = WriteFile(rep.get());
    if (result != OK)
        return result;
    *reportHandle = rep.release();
    return OK;
}

EXPORT int32_t IReport_Open(const char16_t* baseDir, const char16_t* baseFileName, int32_t readOnly, void** reportHandle)
{
    if (!reportHandle)
        return E_INVALID;
    *reportHandle = nullptr;
    return ReadFile(JoinPath(baseDir, baseFileName), VersionCurrent, readOnly != 0, (Report**)reportHandle);
}

EXPORT int32_t IReport_Delete(const char16_t* baseDir, const char16_t* baseFileName)
{
    return Delete(baseDir, baseFileName);
}

EXPORT void IReport_Free(void* reportHandle)
{
    delete (Report*)reportHandle;
}

EXPORT int32_t IReport_Save(void* reportHandle)
{
    Report* rep = (Report*)reportHandle;
    if (!rep)
        return E_INVALID;
    if (rep->readOnly)
        return E_READONLY;
    return WriteFile(rep);
}

EXPORT int32_t IReport_Compress(void* reportHandle, const ProgressCBs* progressCBs)
{
    return Compress((Report*)reportHandle, progressCBs);
}

EXPORT int32_t IReport_GetCurrentSize(void* reportHandle, uint64_t* size)
{
    return CurrentSize((Report*)reportHandle, size);
}

EXPORT int32_t IReport_GetHeaderInfo(void* reportHandle, ReportHeader* header)
{
    return HeaderInfo((Report*)reportHandle, header);
}

EXPORT int32_t IReport_CreateNewEntry(void* reportHandle, void* parentHandle, void* previousHandle, void** nodeHandle)
{
    Report* rep = (Report*)reportHandle;
    if (!rep || !nodeHandle)
        return E_INVALID;
    if (rep->readOnly)
        return E_READONLY;
    Entry* parent = ParentEntry(rep, parentHandle);
    Entry* previous = previousHandle ? ((Node*)previousHandle)->entry : nullptr;
    if (previous)
    {
        Entry* e = parent->first[0];
        while (e && e != previous)
            e = e->next;
        if (!e)
            return E_INVALID;
    }
    *nodeHandle = NewNode(rep, AddEntry(rep, parent, 0, previous, 0));
    return OK;
}

EXPORT int32_t IReport_CreateNewStepChildEntry(void* reportHandle, void* parentHandle, int32_t type, void** nodeHandle)
{
    Report* rep = (Report*)reportHandle;
    if (!rep || !nodeHandle || type < TypeSession || type > TypeFile)
        return E_INVALID;
    if (rep->readOnly)
        return E_READONLY;
    Entry* parent = ParentEntry(rep, parentHandle);
    Entry* last = parent->first[1];
    while (last && last->next)
        last = last->next;
    *nodeHandle = NewNode(rep, AddEntry(rep, parent, 1, last, type));
    return OK;
}

EXPORT int32_t IReport_OpenEntry(void* reportHandle, uint64_t id, void** nodeHandle)
{
    return OpenById((Report*)reportHandle, id, nodeHandle);
}

EXPORT int32_t IReport_GetChild(void* reportHandle, void* parentHandle, void** nodeHandle)
{
    return FirstOf((Report*)reportHandle, parentHandle, 0, nodeHandle);
}

EXPORT int32_t IReport_GetStepChild(void* reportHandle, void* parentHandle, void** nodeHandle)
{
    return FirstOf((Report*)reportHandle, parentHandle, 1, nodeHandle);
}

EXPORT int32_t IReport_GetNext(void* reportHandle, void* nodeHandle, void** nextHandle)
{
    return NextOf((Report*)reportHandle, nodeHandle, nextHandle);
}

EXPORT int32_t IReport_GetNextInPlace(void* reportHandle, void* nodeHandle)
{
    return MoveInPlace((Report*)reportHandle, nodeHandle);
}

// ===================== INode =====================

EXPORT void INode_Free(void* nodeHandle)
{
    delete (Node*)nodeHandle;
}

EXPORT int32_t INode_GetType(void* nodeHandle)
{
    return nodeHandle ? EntryType(((Node*)nodeHandle)->entry) : 0;
}

EXPORT uint64_t INode_GetHandle(void* nodeHandle)
{
    return nodeHandle ? ((Node*)nodeHandle)->entry->id : 0;
}

EXPORT int32_t INode_Close(void* nodeHandle)
{
    return nodeHandle ? OK : E_INVALID;
}

EXPORT int32_t INode_Save(void* nodeHandle)
{
    Node* n = (Node*)nodeHandle;
    if (!n)
        return E_INVALID;
    if (n->report->readOnly)
        return E_READONLY;
    n->entry->props = n->props;
    return OK;
}

EXPORT int32_t INode_GetPropListInterface(void* nodeHandle, void** propertyListHandle)
{
    if (!nodeHandle || !propertyListHandle)
        return E_INVALID;
    *propertyListHandle = &((Node*)nodeHandle)->props;
    return OK;
}

// ===================== IPropList =====================

EXPORT uint16_t IPropList_GetPropCount(void* listHandle)
{
    return listHandle ? (uint16_t)((PropList*)listHandle)->size() : 0;
}

EXPORT int32_t IPropList_GetPropIdEnum(void* listHandle, void** enumHandle)
{
    if (!listHandle || !enumHandle)
        return E_INVALID;
    PropEnum* e = new PropEnum();
    for (auto& kv : *(PropList*)listHandle)
        e->ids.push_back(kv.first);
    *enumHandle = e;
    return OK;
}

EXPORT int32_t IPropList_GetPropSize(void* listHandle, uint16_t propId, uint16_t* size)
{
    if (!listHandle || !size)
        return E_INVALID;
    const Bytes* b = Find((PropList*)listHandle, propId);
    *size = b ? (uint16_t)b->size() : 0;
    return b ? OK : E_NOTFOUND;
}

EXPORT int32_t IPropList_GetPropertyUint8(void* listHandle, uint16_t propId, uint8_t* value)
{
    return GetValue((PropList*)listHandle, propId, TByte, value);
}

EXPORT int32_t IPropList_GetPropertyUint32(void* listHandle, uint16_t propId, uint32_t* value)
{
    return GetValue((PropList*)listHandle, propId, TUint32, value);
}

EXPORT int32_t IPropList_GetPropertyUint64(void* listHandle, uint16_t propId, uint64_t* value)
{
    return GetValue((PropList*)listHandle, propId, TUint64, value);
}

EXPORT int32_t IPropList_GetPropertyFiletime(void* listHandle, uint16_t propId, int64_t* value)
{
    return GetValue((PropList*)listHandle, propId, TDateTime, value);
}

EXPORT int32_t IPropList_GetPropertyStringW(void* listHandle, uint16_t propId, char16_t* buffer, int32_t maxChars)
{
    return GetString((PropList*)listHandle, propId, buffer, maxChars);
}

EXPORT int32_t IPropList_GetPropertyArrayUint8(void* listHandle, uint16_t propId, uint8_t* buffer, int32_t maxCount)
{
    return GetBinary((PropList*)listHandle, propId, buffer, maxCount);
}

EXPORT int32_t IPropList_SetPropertyUint8(void* listHandle, uint16_t propId, uint8_t value)
{
    return SetBytes((PropList*)listHandle, propId, TByte, &value, sizeof(value));
}

EXPORT int32_t IPropList_SetPropertyUint32(void* listHandle, uint16_t propId, uint32_t value)
{
    return SetBytes((PropList*)listHandle, propId, TUint32, &value, sizeof(value));
}

EXPORT int32_t IPropList_SetPropertyUint64(void* listHandle, uint16_t propId, uint64_t value)
{
    return SetBytes((PropList*)listHandle, propId, TUint64, &value, sizeof(value));
}

EXPORT int32_t IPropList_SetPropertyFiletime(void* listHandle, uint16_t propId, const int64_t* value)
{
    return SetBytes((PropList*)listHandle, propId, TDateTime, value, sizeof(int64_t));
}

EXPORT int32_t IPropList_SetPropertyStringW(void* listHandle, uint16_t propId, const char16_t* value, int32_t length)
{
    if (length < 0)
        return E_INVALID;
    return SetBytes((PropList*)listHandle, propId, TString, value, (size_t)length * 2);
}

EXPORT int32_t IPropList_SetPropertyArrayUint8(void* listHandle, uint16_t propId, const uint8_t* data, int32_t count)
{
    if (count < 0)
        return E_INVALID;
    return SetBytes((PropList*)listHandle, propId, TBinary, data, (size_t)count);
}

// ===================== IPropEnum =====================

EXPORT int32_t IPropEnum_MoveNext(void* enumHandle)
{
    PropEnum* e = (PropEnum*)enumHandle;
    if (!e)
        return E_INVALID;
    if (e->started && e->pos < e->ids.size())
        e->pos++;
    e->started = true;
    return e->pos < e->ids.size() ? OK : E_NOTFOUND;
}

EXPORT int32_t IPropEnum_Get16(void* enumHandle, uint16_t* id)
{
    PropEnum* e = (PropEnum*)enumHandle;
    if (!e || !id)
        return E_INVALID;
    if (!e->started || e->pos >= e->ids.size())
        return E_NOTFOUND;
    *id = e->ids[e->pos];
    return OK;
}

EXPORT void IPropEnum_Free(void* enumHandle)
{
    delete (PropEnum*)enumHandle;
}

// The raw form of the list stored in a node's Binary property, for both list kinds' Load.
int32_t LoadListBlob(void* nodeHandle, uint16_t propId, Bytes& raw)
{
    if (!nodeHandle || PropType(propId) != TBinary)
        return E_INVALID;
    const Bytes* blob = Find(&((Node*)nodeHandle)->props, propId);
    if (!blob)
        return E_NOTFOUND;
    return UnpackBlob(*blob, raw) ? OK : E_FORMAT;
}

// ===================== IArrayProp =====================

EXPORT void* IArrayProp_Alloc()
{
    return new ArrayProp();
}

EXPORT void IArrayProp_Free(void* arrayHandle)
{
    delete (ArrayProp*)arrayHandle;
}

EXPORT int32_t IArrayProp_Load(void* arrayHandle, void* nodeHandle, uint16_t propId)
{
    ArrayProp* a = (ArrayProp*)arrayHandle;
    if (!a)
        return E_INVALID;
    Bytes raw;
    int32_t error = LoadListBlob(nodeHandle, propId, raw);
    if (error != OK)
        return error;
    Reader r{raw.data(), raw.size()};
    uint16_t count = r.Get<uint16_t>();
    ArrayProp values;
    for (uint16_t i = 0; i < count && r.ok; i++)
        values.push_back(r.Get<uint32_t>());
    if (!r.ok)
        return E_FORMAT;
    *a = values;
    return OK;
}

EXPORT int32_t IArrayProp_Save(void* arrayHandle, void* nodeHandle, uint16_t propId, int32_t compress)
{
    ArrayProp* a = (ArrayProp*)arrayHandle;
    if (!a || !nodeHandle)
        return E_INVALID;
    Bytes raw;
    Put<uint16_t>(raw, (uint16_t)a->size());
    for (uint32_t v : *a)
        Put<uint32_t>(raw, v);
    Bytes blob = PackBlob(raw, compress != 0);
    return SetBytes(&((Node*)nodeHandle)->props, propId, TBinary, blob.data(), blob.size());
}

EXPORT void IArrayProp_Clear(void* arrayHandle)
{
    if (arrayHandle)
        ((ArrayProp*)arrayHandle)->clear();
}

EXPORT uint16_t IArrayProp_Count(void* arrayHandle)
{
    return arrayHandle ? (uint16_t)((ArrayProp*)arrayHandle)->size() : 0;
}

EXPORT int32_t IArrayProp_Reserve(void* arrayHandle, uint16_t count)
{
    if (!arrayHandle)
        return E_INVALID;
    ((ArrayProp*)arrayHandle)->reserve(count);
    return OK;
}

EXPORT int32_t IArrayProp_Add4(void* arrayHandle, uint32_t value)
{
    ArrayProp* a = (ArrayProp*)arrayHandle;
    if (!a || a->size() >= 0xFFFF)
        return E_INVALID;
    a->push_back(value);
    return OK;
}

EXPORT int32_t IArrayProp_Get4(void* arrayHandle, uint16_t index, uint32_t* value)
{
    ArrayProp* a = (ArrayProp*)arrayHandle;
    if (!a || !value || index >= a->size())
        return E_INVALID;
    *value = (*a)[index];
    return OK;
}

// ===================== IObjectList =====================

EXPORT void* IObjectList_Alloc()
{
    return new ObjectList();
}

EXPORT void IObjectList_Free(void* listHandle)
{
    delete (ObjectList*)listHandle;
}

EXPORT int32_t IObjectList_Load(void* listHandle, void* nodeHandle, uint16_t propId)
{
    ObjectList* l = (ObjectList*)listHandle;
    if (!l)
        return E_INVALID;
    Bytes raw;
    int32_t error = LoadListBlob(nodeHandle, propId, raw);
    if (error != OK)
        return error;
    Reader r{raw.data(), raw.size()};
    uint16_t count = r.Get<uint16_t>();
    ObjectList objects;
    for (uint16_t i = 0; i < count && r.ok; i++)
    {
        objects.push_back(std::make_unique<PropList>());
        GetPropList(r, *objects.back());
    }
    if (!r.ok)
        return E_FORMAT;
    l->swap(objects);
    return OK;
}

EXPORT int32_t IObjectList_Save(void* listHandle, void* nodeHandle, uint16_t propId, int32_t compress)
{
    ObjectList* l = (ObjectList*)listHandle;
    if (!l || !nodeHandle)
        return E_INVALID;
    Bytes raw;
    Put<uint16_t>(raw, (uint16_t)l->size());
    for (auto& props : *l)
        PutPropList(raw, *props);
    Bytes blob = PackBlob(raw, compress != 0);
    return SetBytes(&((Node*)nodeHandle)->props, propId, TBinary, blob.data(), blob.size());
}

EXPORT void IObjectList_Clear(void* listHandle)
{
    if (listHandle)
        ((ObjectList*)listHandle)->clear();
}

EXPORT uint16_t IObjectList_Count(void* listHandle)
{
    return listHandle ? (uint16_t)((ObjectList*)listHandle)->size() : 0;
}

EXPORT int32_t IObjectList_Get(void* listHandle, uint16_t index, void** objectHandle)
{
    ObjectList* l = (ObjectList*)listHandle;
    if (!l || !objectHandle || index >= l->size())
        return E_INVALID;
    *objectHandle = (*l)[index].get();
    return OK;
}

EXPORT int32_t IObjectList_Add(void* listHandle, void** objectHandle)
{
    ObjectList* l = (ObjectList*)listHandle;
    if (!l || !objectHandle || l->size() >= 0xFFFF)
        return E_INVALID;
    l->push_back(std::make_unique<PropList>());
    *objectHandle = l->back().get();
    return OK;
}

// ===================== ILegacyReport (read-only) =====================

EXPORT int32_t ILegacyReport_LegacyLoadLibraries()
{
    return OK;
}

EXPORT void ILegacyReport_LegacyUnloadLibraries()
{
}

EXPORT int32_t ILegacyReport_Open(const char16_t* reportPath, void** reportHandle)
{
    if (!reportHandle || !reportPath)
        return E_INVALID;
    *reportHandle = nullptr;
    return ReadFile(ToUtf8(reportPath), VersionLegacy, true, (Report**)reportHandle);
}

EXPORT int32_t ILegacyReport_Close(void* reportHandle)
{
    return reportHandle ? OK : E_INVALID;
}

EXPORT void ILegacyReport_Free(void* reportHandle)
{
    delete (Report*)reportHandle;
}

EXPORT int32_t ILegacyReport_Delete(const char16_t* baseDir, const char16_t* baseFileName)
{
    return Delete(baseDir, baseFileName);
}

EXPORT int32_t ILegacyReport_Compress(void* reportHandle, const ProgressCBs* progressCBs)
{
    return Compress((Report*)reportHandle, progressCBs);
}

EXPORT int32_t ILegacyReport_GetCurrentSize(void* reportHandle, uint64_t* size)
{
    return CurrentSize((Report*)reportHandle, size);
}

EXPORT int32_t ILegacyReport_GetHeaderInfo(void* reportHandle, ReportHeader* header)
{
    return HeaderInfo((Report*)reportHandle, header);
}

EXPORT int32_t ILegacyReport_OpenEntry(void* reportHandle, uint64_t id, void** nodeHandle)
{
    int32_t result = OpenById((Report*)reportHandle, id, nodeHandle);
    if (result == OK)
        ((Report*)reportHandle)->openEntries++;
    return result;
}

EXPORT int32_t ILegacyReport_CloseEntry(void* reportHandle, void* nodeHandle)
{
    Report* rep = (Report*)reportHandle;
    if (!rep || !nodeHandle)
        return E_INVALID;
    if (rep->openEntries > 0)
        rep->openEntries--;
    return OK;
}

EXPORT int32_t ILegacyReport_GetChild(void* reportHandle, void* parentHandle, void** nodeHandle)
{
    Report* rep = (Report*)reportHandle;
    int list = rep && !parentHandle && rep->root.first[1] ? 1 : 0;
    return FirstOf(rep, parentHandle, list, nodeHandle);
}

EXPORT int32_t ILegacyReport_GetStepChild(void* reportHandle, void* parentHandle, void** nodeHandle)
{
    return FirstOf((Report*)reportHandle, parentHandle, 1, nodeHandle);
}

EXPORT int32_t ILegacyReport_GetNext(void* reportHandle, void* nodeHandle, void** nextHandle)
{
    return NextOf((Report*)reportHandle, nodeHandle, nextHandle, true);
}

EXPORT int32_t ILegacyReport_MoveNext(void* reportHandle, void* nodeHandle)
{
    return MoveInPlace((Report*)reportHandle, nodeHandle, true);
}

// ===================== ILegacyNode (read-only) =====================

EXPORT void ILegacyNode_Free(void* nodeHandle)
{
    delete (Node*)nodeHandle;
}

EXPORT int32_t ILegacyNode_GetType(void* nodeHandle, int32_t* type)
{
    if (!nodeHandle || !type)
        return E_INVALID;
    *type = EntryType(((Node*)nodeHandle)->entry);
    return OK;
}

EXPORT uint64_t ILegacyNode_GetHandle(void* nodeHandle)
{
    return nodeHandle ? ((Node*)nodeHandle)->entry->id : 0;
}

EXPORT int32_t ILegacyNode_GetPropSize(void* nodeHandle, uint16_t propId, uint16_t* size)
{
    if (!nodeHandle || !size)
        return E_INVALID;
    const Bytes* b = Find(&((Node*)nodeHandle)->props, propId);
    *size = b ? (uint16_t)b->size() : 0;
    return OK;
}

EXPORT int32_t ILegacyNode_GetPropertyUint8(void* nodeHandle, uint16_t propId, uint8_t* value)
{
    return LegacyValue(nodeHandle, propId, TByte, value);
}

EXPORT int32_t ILegacyNode_GetPropertyUint32(void* nodeHandle, uint16_t propId, uint32_t* value)
{
    return LegacyValue(nodeHandle, propId, TUint32, value);
}

EXPORT int32_t ILegacyNode_GetPropertyUint64(void* nodeHandle, uint16_t propId, uint64_t* value)
{
    return LegacyValue(nodeHandle, propId, TUint64, value);
}

EXPORT int32_t ILegacyNode_GetPropertyDateTime(void* nodeHandle, uint16_t propId, int64_t* value)
{
    return LegacyValue(nodeHandle, propId, TDateTime, value);
}

EXPORT int32_t ILegacyNode_GetPropertyStringW(void* nodeHandle, uint16_t propId, char16_t* buffer, int32_t maxChars)
{
    if (!nodeHandle || !buffer || maxChars <= 0)
        return E_INVALID;
    PropList* props = &((Node*)nodeHandle)->props;
    if (!Find(props, propId))
    {
        buffer[0] = 0;
        return OK;
    }
    return GetString(props, propId, buffer, maxChars);
}

EXPORT int32_t ILegacyNode_GetPropertyArrayUint8(void* nodeHandle, uint16_t propId, uint8_t* buffer, int32_t maxCount)
{
    if (!nodeHandle)
        return E_INVALID;
    PropList* props = &((Node*)nodeHandle)->props;
    return Find(props, propId) ? GetBinary(props, propId, buffer, maxCount) : OK;
}
