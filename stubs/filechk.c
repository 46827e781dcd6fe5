/*
 * Stand-in for the licensing component (filechk.dll) that Garletor.Core.FileCheck loads. Like
 * the real one it is built for one customer number, product id and X, Y, Z, which callers must
 * pass in their ProductInfo. It holds no licence and grants none: CheckLicense always answers
 * not authorized, and activation, unlock codes, removal, export, borrowing and seats are refused.
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>

#define CUSTOMER_NUMBER 1510
#define PRODUCT_NUMBER 4711
#define X 7
#define Y 13
#define Z 97

#define NOT_AUTHORIZED -4
#define REFUSED -10
#define NO_SEAT_FREE -11
#define WRONG_CHECKSUM -12
#define DLL_VERSION 100
#define SERVICE_VERSION 200
#define UNLOCKING_KEY 0
#define ID_LENGTH 17

static int64_t generalPurpose;

/* The offset that ProductInfo.CalculateOffset adds for a random value. */
static int64_t Offset(int64_t random)
{
    return X + (random * Y) % Z;
}

/* The checksum that ProductInfo.CalculateChecksum gives for a random value. */
static int64_t Checksum(int64_t random)
{
    return (Y + (random * X) % Z + X * Y + Z * X + (Z + X) * Y + X * Y * Z) % 10000;
}

/* An id of 16 hex digits from this machine's host name, mixed with the product and a tag. */
static void Id(char *buffer, int64_t product, int64_t tag)
{
    char host[256] = "";
    uint64_t hash = 14695981039346656037u;
    gethostname(host, sizeof host - 1);
    for (const char *c = host; *c; c++)
    {
        hash = (hash ^ (unsigned char)*c) * 1099511628211u;
    }
    hash = ((hash ^ (uint64_t)product) * 1099511628211u ^ (uint64_t)tag) * 1099511628211u;
    snprintf(buffer, ID_LENGTH, "%016llX", (unsigned long long)hash);
}

int ValidateDLL(int64_t *customerNumber, int64_t *productNumber, int64_t *value)
{
    return (*customerNumber == CUSTOMER_NUMBER && *productNumber == PRODUCT_NUMBER) + Offset(*value);
}

/* Not authorized, with mode details 1. */
int CheckLicense(int64_t *value)
{
    int result = NOT_AUTHORIZED + Offset(*value);
    *value = 1;
    return result;
}

int AuditLicense(int64_t *value)
{
    return REFUSED;
}

/* No module is licensed: the mask is empty. */
int CheckFlags(int64_t *module)
{
    *module = 0;
    return 0;
}

int GetComputerID(char *computerId)
{
    Id(computerId, 0, 0);
    return 0;
}

int DisplayInstallationID(char *installationId)
{
    Id(installationId, PRODUCT_NUMBER, 1);
    return 0;
}

int DisplayRequestNumber(char *requestNumber)
{
    Id(requestNumber, PRODUCT_NUMBER, 2);
    return 0;
}

/* No seat was ever borrowed, so there is no host. */
int GetHostName(char *hostName)
{
    hostName[0] = 0;
    return 1;
}

int PutGeneralPurpose(int64_t *value, int64_t *random, int64_t *checksum)
{
    if (*checksum != Checksum(*random))
    {
        return WRONG_CHECKSUM;
    }
    generalPurpose = *value;
    return 0;
}

int GetGeneralPurpose(int64_t *value)
{
    *value = generalPurpose;
    return 0;
}

int ViewUses(int64_t *uses)
{
    return 0;
}

int SubtractUses(int64_t *uses, int64_t *usesNumber)
{
    return REFUSED;
}

/* Year 0: no expiration date. */
int ViewExpirationDate(int64_t *month, int64_t *day, int64_t *year)
{
    *month = *day = *year = 0;
    return 0;
}

int InternetActivate(const char *licenseCode, char *proxyPort, int portNumber)
{
    return REFUSED;
}

int ReturnLicense(const char *licenseCode, char *proxyPort, int64_t portNumber)
{
    return REFUSED;
}

int InstallLicense(const char *unlockCode)
{
    return REFUSED;
}

int RemoveLicense(char *removalCode)
{
    return REFUSED;
}

int ExportLicense(const char *licenseNumber, char *certificate)
{
    return REFUSED;
}

int AuthorizeLicenseSeat(const char *authorizationRequestNumber, char *authorizationNumber, int days)
{
    return REFUSED;
}

int ExportLicenseSeat(const char *authorizationNumber)
{
    return REFUSED;
}

int ReturnLicenseSeat(void)
{
    return REFUSED;
}

int LogUserOn(int64_t *random, int64_t *checksum)
{
    return *checksum == Checksum(*random) ? NO_SEAT_FREE : WRONG_CHECKSUM;
}

int LogUserOff(int64_t *random, int64_t *checksum)
{
    return REFUSED;
}

int GetMaxNumberOfUsers(void)
{
    return 0;
}

int GetConcurrentUsers(void)
{
    return 0;
}

int GetMaxUserStatistic(int64_t *value)
{
    *value = 0;
    return 0;
}

int IsServerLocal(void)
{
    return 0;
}

int DisplayVersion(void)
{
    return DLL_VERSION;
}

int ReturnVersion(void)
{
    return DLL_VERSION;
}

int ReturnServiceVersion(void)
{
    return SERVICE_VERSION;
}

int GetActivationMethod(void)
{
    return UNLOCKING_KEY;
}

int UsesLicenseCertificate(void)
{
    return 0;
}

int WaitForFinish(void)
{
    return 0;
}
