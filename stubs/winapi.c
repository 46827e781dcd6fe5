/*
 * Stand-in for the Windows calls that Garletor.Core.FileCheck makes, for machines without
 * Windows: kernel32.dll's LoadLibrary, GetProcAddress and FreeLibrary done by dlopen, dlsym and
 * dlclose, and wintrust.dll's WinVerifyTrust, which verifies nothing and answers that the file
 * carries no signature, so the signature check stays in force.
 * Garletor.Core.FileCheck.dll.config maps both DLLs to this library under Mono.
 */
#include <dlfcn.h>
#include <stdint.h>

#define TRUST_E_NOSIGNATURE 0x800B0100u

void *LoadLibrary(const char *fileName)
{
    return dlopen(fileName, RTLD_NOW | RTLD_LOCAL);
}

void *GetProcAddress(void *module, const char *procName)
{
    return dlsym(module, procName);
}

/* Like Windows, nonzero on success. */
intptr_t FreeLibrary(void *module)
{
    return dlclose(module) == 0;
}

uint32_t WinVerifyTrust(void *window, void *action, void *data)
{
    return TRUST_E_NOSIGNATURE;
}
