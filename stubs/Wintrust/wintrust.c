/*
 * Stand-in for Windows' Wintrust.dll on Linux (Mono loads it as libWintrust.so when the library
 * calls WinVerifyTrust). It answers only the question SignatureValidator asks: does the file carry
 * an Authenticode signature? 0 when the PE file's security directory holds a PKCS#7 signed-data
 * certificate, TRUST_E_NOSIGNATURE (0x800B0100) when it holds none, TRUST_E_SUBJECT_FORM_UNKNOWN
 * (0x800B0003) when the file cannot be read as a PE file. Whose certificate it is stays for
 * SignatureValidator to check.
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define TRUST_E_NOSIGNATURE 0x800B0100u
#define TRUST_E_SUBJECT_FORM_UNKNOWN 0x800B0003u

/* The two structures as SignatureValidator lays them out. */
typedef struct {
    uint32_t cbStruct;
    const char *pcwszFilePath; /* marshalled by Mono as a UTF-8 string */
    void *hFile;
    void *pgKnownSubject;
} WINTRUST_FILE_INFO;

typedef struct {
    uint32_t cbStruct;
    void *pPolicyCallbackData;
    void *pSIPClientData;
    uint32_t dwUIChoice;
    uint32_t fdwRevocationChecks;
    uint32_t dwUnionChoice;
    WINTRUST_FILE_INFO *pFile;
} WINTRUST_DATA;

static int read_at(FILE *f, long offset, void *buffer, size_t size)
{
    return fseek(f, offset, SEEK_SET) == 0 && fread(buffer, 1, size, f) == size;
}

static uint32_t has_signature(const char *path)
{
    FILE *f = fopen(path, "rb");
    uint32_t pe = 0, signature = 0, cert_offset = 0, cert_size = 0;
    uint16_t magic = 0, cert_type = 0;
    uint32_t result = TRUST_E_SUBJECT_FORM_UNKNOWN;
    if (!f)
        return result;
    if (read_at(f, 0x3C, &pe, 4) && read_at(f, pe, &signature, 4) && signature == 0x4550 &&
        read_at(f, pe + 24, &magic, 2) && (magic == 0x10B || magic == 0x20B)) {
        /* data directory 4 (security) of the optional header */
        long directory = pe + 24 + (magic == 0x10B ? 96 : 112) + 4 * 8;
        result = TRUST_E_NOSIGNATURE;
        if (read_at(f, directory, &cert_offset, 4) && read_at(f, directory + 4, &cert_size, 4) &&
            cert_offset != 0 && cert_size >= 8 && read_at(f, cert_offset + 6, &cert_type, 2) &&
            cert_type == 2 /* WIN_CERT_TYPE_PKCS_SIGNED_DATA */)
            result = 0;
    }
    fclose(f);
    return result;
}

uint32_t WinVerifyTrust(void *hwnd, void *action, WINTRUST_DATA *data)
{
    (void)hwnd;
    (void)action;
    if (!data || data->dwUnionChoice != 1 || !data->pFile || !data->pFile->pcwszFilePath)
        return TRUST_E_SUBJECT_FORM_UNKNOWN;
    return has_signature(data->pFile->pcwszFilePath);
}
