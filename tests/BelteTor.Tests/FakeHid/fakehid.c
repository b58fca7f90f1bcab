/*
 * Test stand-in for the Windows HID host (kernel32.dll, hid.dll): the entry points that
 * Win32API.UsbHidCtrl calls for report exchange, each handed to the fake device that a test
 * registers from managed code (FakeHidDevice.cs). BelteTor.dll.config maps the two DLL names to
 * this library under Mono. Built by BelteTor.Tests.csproj with gcc.
 */
#include <errno.h>
#include <stdint.h>

enum { WRITE = 0, READ = 1, SET_FEATURE = 2, GET_FEATURE = 3, LATE = 4 };
#define ERROR_GEN_FAILURE 31
#define ERROR_IO_PENDING 997

typedef int32_t (*transfer_fn)(int32_t kind, intptr_t handle, uint8_t *buffer, uint32_t size, uint32_t *done);

static transfer_fn device;
static __thread uint32_t last_count;
static __thread int32_t last_ok;
static __thread uint8_t *read_buffer;
static __thread uint32_t read_size;

void fakehid_register(transfer_fn fn) { device = fn; }

static int32_t transfer(int32_t kind, intptr_t handle, uint8_t *buffer, uint32_t size, uint32_t *done)
{
    uint32_t count = 0;
    int32_t ok = device != 0 && device(kind, handle, buffer, size, &count);
    last_count = count;
    last_ok = ok;
    if (done) *done = count;
    /* A read that finds no report is left pending, as an overlapped read on Windows is. */
    errno = ok ? 0 : (kind == READ ? ERROR_IO_PENDING : ERROR_GEN_FAILURE);
    return ok;
}

intptr_t CreateFileW(const uint16_t *name, uint32_t access, uint32_t share, void *security,
                     uint32_t disposition, uint32_t flags, void *template_file) { return 0x100; }
int32_t CloseHandle(intptr_t handle) { return 1; }
int32_t WriteFile(intptr_t handle, uint8_t *buffer, uint32_t size, uint32_t *done, void *overlapped)
{ return transfer(WRITE, handle, buffer, size, done); }
int32_t ReadFile(intptr_t handle, uint8_t *buffer, uint32_t size, uint32_t *done, void *overlapped)
{ read_buffer = buffer; read_size = size; return transfer(READ, handle, buffer, size, done); }
int32_t GetOverlappedResult(intptr_t handle, void *overlapped, uint32_t *done, int32_t wait)
{ *done = last_count; return last_ok; }
/* A pending read may complete as it is cancelled: with a report the device queued as late. */
int32_t CancelIoEx(intptr_t handle, void *overlapped) { transfer(LATE, handle, read_buffer, read_size, 0); return 1; }
int32_t HidD_SetFeature(intptr_t handle, uint8_t *report, uint32_t length)
{ return transfer(SET_FEATURE, handle, report, length, 0); }
int32_t HidD_GetFeature(intptr_t handle, uint8_t *report, uint32_t length)
{ return transfer(GET_FEATURE, handle, report, length, 0); }
/* winmm.dll: the timer resolution calls around HighPrecisionTimer.Sleep. */
uint32_t timeBeginPeriod(uint32_t period) { return 0; }
uint32_t timeEndPeriod(uint32_t period) { return 0; }
