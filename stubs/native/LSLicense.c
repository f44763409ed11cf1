/* Stand-in for the native licence libraries LSLicense<Product> (a licence service): one source, built into one
 * lib<name>.so per product name listed in LSLicense.names. It ALWAYS refuses: no licence is activated, no
 * product key is valid, no activation (online, offline or from a file), no lease from a floating server, no
 * trial, no TOTP, no module signature. The 23 entry points match the wrappers' DllImport declarations
 * (Cdecl, strings as UTF-16, one-byte bools); the error codes are those of LicenseManager.Core.LicenseError. */
#include <stdint.h>
#include <string.h>
#include <stdio.h>

typedef uint16_t wchar16;                    /* CharSet.Unicode strings under Mono: UTF-16 */

typedef struct { int32_t year, month, day; } LSDate;
typedef struct { wchar16 name[256]; uint8_t enabled; } LSToken;
typedef struct {                             /* LicenseBase.LicenseDefinition, sequential layout */
    LSDate start, end;
    wchar16 company[256], name[256], email[256], phone[256], site[256], generatedBy[256], information[256], quotation[256];
    uint8_t soldLicense;
    int32_t tokensNumber;
    LSToken tokens[20];
} LSDefinition;

enum { NODELOCK = 0, SERVER = 1 };           /* LicenseBase.LicenseMode */
enum { LICENSE_NOT_ACTIVATED = -3 };         /* LicenseBase.LicenseReturn */
enum {
    S_OK = 0x0,
    LS_E_LIBRARY_NOT_INITIALIZED = 0x6, LS_E_LICENSE_MODE_NOT_SERVER = 0x7, LS_E_LICENSE_MODE_NOT_NODELOCK = 0x8,
    LS_E_TA_LICENSE_NOT_ACTIVATED = 0x11, LS_E_CHECK_SAVE_KEY = 0x14,
    TA_E_PKEY = 0x402, TA_E_ACTIVATE = 0x403, TA_E_TRIAL = 0x409,
    TF_E_INET = 0x804, TF_E_NO_FREE_LEASES = 0x805, TF_E_NO_LEASE = 0x80A,
};

static int g_initialized;
static int32_t g_mode = NODELOCK;

typedef void (*ExpiredCallback)(void);
typedef void (*TrialCallback)(int32_t);
typedef void (*CheckCallback)(int32_t, int32_t, LSDefinition);

/* Writes an ASCII text into a UTF-16 buffer of the given size in bytes, terminated. */
static void put_text(wchar16 *buffer, size_t bytes, const char *text)
{
    size_t n = 0, max = bytes / sizeof(wchar16) - 1;
    if (!buffer) return;
    for (; text[n] && n < max; n++) buffer[n] = (wchar16)(unsigned char)text[n];
    buffer[n] = 0;
}

/* Calls that need Init and, for some, a given mode. */
static int32_t refusal(int need_mode, int32_t refused)
{
    if (!g_initialized) return LS_E_LIBRARY_NOT_INITIALIZED;
    if (need_mode == NODELOCK && g_mode != NODELOCK) return LS_E_LICENSE_MODE_NOT_NODELOCK;
    if (need_mode == SERVER && g_mode != SERVER) return LS_E_LICENSE_MODE_NOT_SERVER;
    return refused;
}
#define ANY_MODE (-1)

/* What CheckLicense finds: nothing activated here, and no lease from a server. */
static int32_t check(int32_t *rc, LSDefinition *definition)
{
    if (rc) *rc = LICENSE_NOT_ACTIVATED;
    if (definition) memset(definition, 0, sizeof *definition);
    return refusal(ANY_MODE, g_mode == SERVER ? TF_E_NO_FREE_LEASES : LS_E_TA_LICENSE_NOT_ACTIVATED);
}

int32_t Init(int32_t mode, ExpiredCallback callback) { (void)callback; g_mode = mode; g_initialized = 1; return S_OK; }
void Release(void) { g_initialized = 0; }
int32_t GetLicenseMode(void) { return g_mode; }

void LicenceErrorCodeToUserMessage(int32_t code, wchar16 *message)   /* the wrappers give 512 bytes */
{
    const char *text;
    char other[96];
    switch (code) {
    case S_OK: text = ""; break;
    case LS_E_LIBRARY_NOT_INITIALIZED: text = "Refused: the licence library is not initialised."; break;
    case LS_E_LICENSE_MODE_NOT_SERVER: text = "Refused: the licence is not in floating (server) mode."; break;
    case LS_E_LICENSE_MODE_NOT_NODELOCK: text = "Refused: the licence is not in node-locked mode."; break;
    case LS_E_TA_LICENSE_NOT_ACTIVATED: text = "Refused: no licence is activated on this machine."; break;
    case LS_E_CHECK_SAVE_KEY: text = "Refused: the product key is not valid."; break;
    case TA_E_PKEY: text = "Refused: no valid product key is saved."; break;
    case TA_E_ACTIVATE: text = "Refused: the activation is refused."; break;
    case TA_E_TRIAL: text = "Refused: no trial licence is granted."; break;
    case TF_E_INET: text = "Refused: the licence server refuses the connection."; break;
    case TF_E_NO_FREE_LEASES: text = "Refused: the licence server grants no lease."; break;
    case TF_E_NO_LEASE: text = "Refused: there is no lease to drop."; break;
    default: snprintf(other, sizeof other, "Refused by the licence service (error %d).", code); text = other; break;
    }
    put_text(message, 512, text);
}

int32_t CheckLicense(int32_t *rc, LSDefinition *definition) { return check(rc, definition); }
/* The check is refused before it starts, so the callback is never called. */
int32_t CheckLicenseAsync(CheckCallback callback) { (void)callback; return check(NULL, NULL); }
int32_t VerifyGenuineOnline(void) { return refusal(NODELOCK, LS_E_TA_LICENSE_NOT_ACTIVATED); }

int32_t SaveProductKey(int32_t storage, const wchar16 *key) { (void)storage; (void)key; return refusal(ANY_MODE, LS_E_CHECK_SAVE_KEY); }
int32_t GetProductKey(wchar16 *key) { put_text(key, 512, ""); return refusal(ANY_MODE, TA_E_PKEY); }
int32_t IsProductKeyValid(void) { return refusal(ANY_MODE, TA_E_PKEY); }
int32_t ActivateLicense(void) { return refusal(NODELOCK, TA_E_PKEY); }
/* No request file is written: without a saved key there is nothing to request. */
int32_t ActivationRequestToFile(const wchar16 *path) { (void)path; return refusal(NODELOCK, TA_E_PKEY); }
int32_t ActivateFromFile(const wchar16 *path) { (void)path; return refusal(NODELOCK, TA_E_ACTIVATE); }
int32_t DeactivateLicense(uint8_t erase) { (void)erase; return refusal(NODELOCK, LS_E_TA_LICENSE_NOT_ACTIVATED); }
int32_t DeactivateLicenseRequestToFile(const wchar16 *path, uint8_t erase) { (void)path; (void)erase; return refusal(NODELOCK, LS_E_TA_LICENSE_NOT_ACTIVATED); }

int32_t GetExtraData(int32_t *installation, wchar16 *computer, wchar16 *user)
{
    if (installation) *installation = 0;
    put_text(computer, 512, "");
    put_text(user, 512, "");
    return refusal(NODELOCK, LS_E_TA_LICENSE_NOT_ACTIVATED);
}

int32_t AskTrialLicense(int32_t storage, TrialCallback callback) { (void)storage; (void)callback; return refusal(ANY_MODE, TA_E_TRIAL); }
int32_t GetTrialDaysRemaining(int32_t storage, uint32_t *days) { (void)storage; if (days) *days = 0; return refusal(ANY_MODE, TA_E_TRIAL); }

int32_t SetLicenseServer(int32_t storage, const wchar16 *host, uint16_t port) { (void)storage; (void)host; (void)port; return refusal(SERVER, TF_E_INET); }
int32_t DropLeaseToServer(void) { return refusal(SERVER, TF_E_NO_LEASE); }

int32_t GetTOTP(const wchar16 *service, wchar16 *signature) { (void)service; put_text(signature, 128, ""); return refusal(ANY_MODE, LS_E_TA_LICENSE_NOT_ACTIVATED); }
int32_t GenerateModuleSignature(const wchar16 *module, wchar16 *signature) { (void)module; put_text(signature, 192, ""); return refusal(ANY_MODE, LS_E_TA_LICENSE_NOT_ACTIVATED); }
int32_t CheckModuleSignature(const wchar16 *module, const wchar16 *signature) { (void)module; (void)signature; return refusal(ANY_MODE, LS_E_TA_LICENSE_NOT_ACTIVATED); }
