/*
 * Stand-in for the phone's system DLLs (coredll, sms, aygshell, phone, cellcore, wzcsapi), so the
 * app runs off the phone. It exports the functions the app's [DllImport]s call, with the
 * signatures they have under 64-bit Mono, and does the plain thing: a 240x320 Pocket PC screen
 * that cannot rotate, a soft input panel 80 pixels high, LEDs and vibrator that keep their state,
 * a data connection that is always up, no dial-up (RAS) connections, no network shares and no
 * wireless adapters. Sent text messages go to outbox.txt (a number that is not an optional + and
 * three or more digits is refused as an invalid address) and dialled numbers to calls.txt, and
 * the phone's folders (My Documents, Windows/StartUp, Windows/Start Menu) lie in the device
 * folder: $DEVICE_DIR, else $HOME/.device.
 * Strings: UTF-16 where the managed side says CharSet.Unicode, else UTF-8 (Mono's default).
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/statvfs.h>
#include "device.h"

#define SCREEN_W 240
#define SCREEN_H 320
#define SIP_H 80

/* ---- helpers ---- */

const char *device_dir(void)
{
	static char dir[1024];
	const char *env = getenv("DEVICE_DIR");
	if (env && *env)
		snprintf(dir, sizeof dir, "%s", env);
	else
		snprintf(dir, sizeof dir, "%s/.device", getenv("HOME") ? getenv("HOME") : ".");
	return dir;
}

/* Makes the folder and its parents; 0 on success. */
int make_dirs(const char *path)
{
	char buf[1024];
	snprintf(buf, sizeof buf, "%s", path);
	for (char *p = buf + 1; *p; p++)
		if (*p == '/') {
			*p = 0;
			mkdir(buf, 0755);
			*p = '/';
		}
	mkdir(buf, 0755);
	struct stat st;
	return stat(buf, &st) == 0 && S_ISDIR(st.st_mode) ? 0 : -1;
}

/* UTF-16 (at most n units, or up to NUL when n < 0) to UTF-8. */
void to_utf8(const wchar *s, int n, char *out, size_t size)
{
	size_t o = 0;
	for (int i = 0; s && (n < 0 || i < n) && s[i] && o + 4 < size; i++) {
		uint32_t c = s[i];
		if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000 && (n < 0 || i + 1 < n))
			c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
		if (c < 0x80)
			out[o++] = (char)c;
		else if (c < 0x800) {
			out[o++] = (char)(0xC0 | c >> 6);
			out[o++] = (char)(0x80 | (c & 0x3F));
		} else if (c < 0x10000) {
			out[o++] = (char)(0xE0 | c >> 12);
			out[o++] = (char)(0x80 | (c >> 6 & 0x3F));
			out[o++] = (char)(0x80 | (c & 0x3F));
		} else {
			out[o++] = (char)(0xF0 | c >> 18);
			out[o++] = (char)(0x80 | (c >> 12 & 0x3F));
			out[o++] = (char)(0x80 | (c >> 6 & 0x3F));
			out[o++] = (char)(0x80 | (c & 0x3F));
		}
	}
	out[o] = 0;
}

/* UTF-8 to UTF-16 into a buffer of size units; 0 when it does not fit. */
int to_utf16(const char *s, wchar *out, size_t size)
{
	size_t o = 0;
	const unsigned char *p = (const unsigned char *)s;
	while (*p) {
		uint32_t c;
		if (*p < 0x80)
			c = *p++;
		else if (*p < 0xE0 && p[1])
			c = (*p & 0x1F) << 6 | (p[1] & 0x3F), p += 2;
		else if (*p < 0xF0 && p[1] && p[2])
			c = (*p & 0x0F) << 12 | (p[1] & 0x3F) << 6 | (p[2] & 0x3F), p += 3;
		else if (p[1] && p[2] && p[3])
			c = (*p & 0x07) << 18 | (p[1] & 0x3F) << 12 | (p[2] & 0x3F) << 6 | (p[3] & 0x3F), p += 4;
		else
			break;
		if (c >= 0x10000) {
			if (o + 2 >= size)
				return 0;
			out[o++] = (wchar)(0xD800 + ((c - 0x10000) >> 10));
			out[o++] = (wchar)(0xDC00 + ((c - 0x10000) & 0x3FF));
		} else {
			if (o + 1 >= size)
				return 0;
			out[o++] = (wchar)c;
		}
	}
	out[o] = 0;
	return 1;
}

/* Appends one line to a file in the device folder; 0 on success. */
int append_line(const char *file, const char *a, const char *b)
{
	char path[1200];
	if (make_dirs(device_dir()) != 0)
		return -1;
	snprintf(path, sizeof path, "%s/%s", device_dir(), file);
	FILE *f = fopen(path, "a");
	if (!f)
		return -1;
	fprintf(f, "%s\t%s\n", a, b);
	fclose(f);
	return 0;
}

/* ==== coredll ==== */

enum { SM_CXSCREEN, SM_CYSCREEN, SM_CXVSCROLL, SM_CYHSCROLL, SM_CYCAPTION, SM_CXBORDER, SM_CYBORDER,
	SM_CXDLGFRAME, SM_CYDLGFRAME, SM_CXICON = 11, SM_CYICON = 12 };

int GetSystemMetrics(int index)
{
	switch (index) {
	case SM_CXSCREEN: return SCREEN_W;
	case SM_CYSCREEN: return SCREEN_H;
	case SM_CXVSCROLL: case SM_CYHSCROLL: return 13;
	case SM_CYCAPTION: return 26;
	case SM_CXBORDER: case SM_CYBORDER: return 1;
	case SM_CXDLGFRAME: case SM_CYDLGFRAME: return 2;
	case SM_CXICON: case SM_CYICON: return 32;
	default: return 0;
	}
}

typedef struct {
	uint16_t wProcessorArchitecture, wReserved;
	uint32_t dwPageSize;
	void *lpMinimumApplicationAddress, *lpMaximumApplicationAddress;
	uintptr_t dwActiveProcessorMask;
	uint32_t dwNumberOfProcessors, dwProcessorType, dwAllocationGranularity;
	uint16_t wProcessorLevel, wProcessorRevision;
} SYSTEM_INFO;

void GetSystemInfo(SYSTEM_INFO *si)
{
	memset(si, 0, sizeof *si);
	si->wProcessorArchitecture = 5;	/* ARM */
	si->dwPageSize = 4096;
	si->lpMinimumApplicationAddress = (void *)0x10000;
	si->lpMaximumApplicationAddress = (void *)0x7FFFFFFF;
	si->dwActiveProcessorMask = 1;
	si->dwNumberOfProcessors = 1;
	si->dwProcessorType = 2577;	/* StrongARM */
	si->dwAllocationGranularity = 65536;
	si->wProcessorLevel = 4;
}

int IsBadCodePtr(void *fn)
{
	return fn == NULL;
}

/* Enters fn as a window procedure, the argument array in the message slot. */
intptr_t CallWindowProc(intptr_t (*fn)(void *, int *, int, int), void *hwnd, int *params, int p1, int p2)
{
	return fn(hwnd, params, p1, p2);
}

typedef struct { int32_t left, top, right, bottom; } RECT;

static RECT work_area = { 0, 0, SCREEN_W, SCREEN_H };
static int sip_on;

#define SPI_SETWORKAREA 47
#define SPI_GETWORKAREA 48
#define SPI_GETPLATFORMTYPE 257

int SystemParametersInfo(uint32_t action, uint32_t param, void *pv, uint32_t winini)
{
	switch (action) {
	case SPI_GETPLATFORMTYPE:
		return to_utf16("PocketPC", pv, param / 2);
	case SPI_GETWORKAREA:
		*(RECT *)pv = work_area;
		return 1;
	case SPI_SETWORKAREA:
		work_area = *(RECT *)pv;
		return 1;
	default:
		return 0;
	}
}

/* DEVMODEW as the managed side lays it out: dmSize at 68, dmFields at 72, dmDisplayOrientation at 188. */
#define DM_DISPLAYQUERYORIENTATION 0x01000000
#define CDS_TEST 2
#define DISP_CHANGE_SUCCESSFUL 0
#define DISP_CHANGE_BADMODE (-2)

int ChangeDisplaySettingsEx(const wchar *device, unsigned char *devmode, void *hwnd, int flags, void *param)
{
	uint32_t fields;
	memcpy(&fields, devmode + 72, 4);
	if ((flags & CDS_TEST) && (fields & DM_DISPLAYQUERYORIENTATION)) {
		uint32_t upright_only = 0;	/* DMDO_0 */
		memcpy(devmode + 188, &upright_only, 4);
		return DISP_CHANGE_SUCCESSFUL;
	}
	return DISP_CHANGE_BADMODE;
}

/* ---- soft input panel ---- */

typedef struct {
	uint32_t cbSize, fdwFlags;
	RECT rcVisibleDesktop, rcSipRect;
	uint32_t dwImDataSize;
	void *pvImData;
} SIPINFO;

#define SIPF_ON 1

int SipShowIM(uint32_t flags)
{
	sip_on = (flags & SIPF_ON) != 0;
	return 1;
}

int SipGetInfo(SIPINFO *info)
{
	info->fdwFlags = sip_on ? SIPF_ON : 0;
	info->rcSipRect = (RECT){ 0, SCREEN_H - SIP_H, SCREEN_W, SCREEN_H };
	info->rcVisibleDesktop = (RECT){ 0, 0, SCREEN_W, sip_on ? SCREEN_H - SIP_H : SCREEN_H };
	info->dwImDataSize = 0;
	info->pvImData = NULL;
	return 1;
}

/* ---- folders, shortcuts, store ---- */

#define CSIDL_PERSONAL 5
#define CSIDL_STARTUP 7
#define CSIDL_STARTMENU 11

int SHGetSpecialFolderPath(void *hwnd, wchar *path, int csidl, int create)
{
	const char *sub = csidl == CSIDL_PERSONAL ? "My Documents"
		: csidl == CSIDL_STARTUP ? "Windows/StartUp"
		: csidl == CSIDL_STARTMENU ? "Windows/Start Menu" : NULL;
	char buf[1200];
	if (!sub)
		return 0;
	snprintf(buf, sizeof buf, "%s/%s", device_dir(), sub);
	return make_dirs(buf) == 0 && to_utf16(buf, path, 260);
}

/* A shortcut file holds "<length>#<target>". */
int SHCreateShortcut(const char *shortcut, const char *target)
{
	FILE *f = fopen(shortcut, "w");
	if (!f)
		return 0;
	fprintf(f, "%d#%s", (int)strlen(target), target);
	return fclose(f) == 0;
}

int SHGetShortcutTarget(const char *shortcut, char *target, int max)
{
	char buf[1024];
	FILE *f = fopen(shortcut, "r");
	if (!f)
		return 0;
	size_t n = fread(buf, 1, sizeof buf - 1, f);
	fclose(f);
	buf[n] = 0;
	char *t = strchr(buf, '#');
	if (!t || max <= 0)
		return 0;
	snprintf(target, (size_t)max, "%s", t + 1);
	return 1;
}

typedef struct { int32_t dwStoreSize, dwFreeSize; } STORE_INFORMATION;

int GetStoreInformation(STORE_INFORMATION *si)
{
	struct statvfs st;
	if (make_dirs(device_dir()) != 0 || statvfs(device_dir(), &st) != 0)
		return 0;
	unsigned long long total = (unsigned long long)st.f_blocks * st.f_frsize;
	unsigned long long avail = (unsigned long long)st.f_bavail * st.f_frsize;
	si->dwStoreSize = total > INT32_MAX ? INT32_MAX : (int32_t)total;
	si->dwFreeSize = avail > INT32_MAX ? INT32_MAX : (int32_t)avail;
	return 1;
}

/* ---- LEDs and notifications ---- */

typedef struct {
	uint32_t LedNum;
	int32_t OffOnBlink, TotalCycleTime, OnTime, OffTime, MetaCycleOn, MetaCycleOff;
} NLED_SETTINGS_INFO;

#define NLED_SETTINGS_INFO_ID 2
#define LED_COUNT 4

static int led_state[LED_COUNT];

int NLedSetDevice(int id, void *info)
{
	NLED_SETTINGS_INFO *s = info;
	if (id != NLED_SETTINGS_INFO_ID || s->LedNum >= LED_COUNT)
		return 0;
	led_state[s->LedNum] = s->OffOnBlink;
	return 1;
}

#define MAX_NOTIFICATIONS 16

static struct { char app[512]; int event; } notifications[MAX_NOTIFICATIONS];

/* Registers app to be run (or a named event set) at a system event; event 0 removes it. */
int CeRunAppAtEvent(const wchar *app, int event)
{
	char name[512];
	to_utf8(app, -1, name, sizeof name);
	int free_slot = -1;
	for (int i = 0; i < MAX_NOTIFICATIONS; i++) {
		if (notifications[i].event && strcmp(notifications[i].app, name) == 0) {
			if (event == 0)
				notifications[i].event = 0;
			else if (event != notifications[i].event)
				continue;
			return 1;
		}
		if (!notifications[i].event && free_slot < 0)
			free_slot = i;
	}
	if (event == 0)
		return 1;
	if (free_slot < 0)
		return 0;
	snprintf(notifications[free_slot].app, sizeof notifications[free_slot].app, "%s", name);
	notifications[free_slot].event = event;
	return 1;
}

/* ---- dial-up (RAS): none ---- */

#define ERROR_INVALID_HANDLE 6

int RasEnumConnections(void *conns, int *size, int *count)
{
	*size = 0;
	*count = 0;
	return 0;
}

int RasHangUp(void *conn)
{
	return ERROR_INVALID_HANDLE;
}

/* ---- network shares (WNet): no network ---- */

#define ERROR_NO_MORE_ITEMS 259
#define ERROR_NO_NETWORK 1222
#define ERROR_NOT_CONNECTED 2250

int WNetAddConnection3(void *hwnd, void *res, const char *password, const char *user, int flags)
{
	return ERROR_NO_NETWORK;
}

int WNetCancelConnection2(const char *name, int flags, int force)
{
	return ERROR_NOT_CONNECTED;
}

int WNetGetConnection(const char *local, char *remote, int *len)
{
	return ERROR_NOT_CONNECTED;
}

int WNetOpenEnum(int scope, int type, int usage, void *res, void **handle)
{
	return ERROR_NO_NETWORK;
}

int WNetEnumResource(void *handle, int *count, void *buf, int *size)
{
	*count = 0;
	return ERROR_NO_MORE_ITEMS;
}

/* ==== sms ==== */

#define SMS_HANDLE 1

intptr_t SmsOpen(const char *protocol, intptr_t modes, intptr_t *handle, intptr_t event)
{
	*handle = SMS_HANDLE;
	return 0;
}

#define SMS_E_INVALIDADDRESS ((intptr_t)(int)0x82B00007)

/* A number the network takes: an optional +, then at least three digits. */
static int valid_number(const char *n)
{
	int digits = 0;
	for (const char *p = n + (*n == '+'); *p; p++, digits++)
		if (*p < '0' || *p > '9')
			return 0;
	return digits >= 3;
}

/* The destination is an SMS_ADDRESS: a 4-byte type, then the number in UTF-16. */
intptr_t SmsSendMessage(intptr_t handle, void *smsc, unsigned char *dest, void *validity,
	const unsigned char *data, intptr_t data_size, const unsigned char *psd, intptr_t psd_size,
	int encoding, intptr_t options, void *message_id)
{
	char number[256], text[4096];
	wchar addr[128], body[1024];
	size_t n = data_size / 2 < 1023 ? (size_t)data_size / 2 : 1023;
	if (handle != SMS_HANDLE)
		return -1;
	memcpy(addr, dest + 4, sizeof addr - 2);
	addr[127] = 0;
	memcpy(body, data, n * 2);
	to_utf8(addr, -1, number, sizeof number);
	to_utf8(body, (int)n, text, sizeof text);
	if (!valid_number(number))
		return SMS_E_INVALIDADDRESS;
	return append_line("outbox.txt", number, text) == 0 ? 0 : -1;
}

intptr_t SmsClose(intptr_t handle)
{
	return 0;
}

/* ==== aygshell ==== */

static int vibrating;

int Vibrate(uint32_t notes, void *pattern, int repeat, uint32_t timeout)
{
	vibrating = 1;
	return 0;
}

int VibrateStop(void)
{
	vibrating = 0;
	return 0;
}

/* ==== phone ==== */

typedef struct {
	uint32_t cbSize, dwFlags;
	const wchar *pszDestAddress, *pszAppName, *pszCalledParty, *pszComment;
} PHONEMAKECALLINFO;

int PhoneMakeCall(PHONEMAKECALLINFO *info)
{
	char number[256], party[256];
	to_utf8(info->pszDestAddress, -1, number, sizeof number);
	to_utf8(info->pszCalledParty, -1, party, sizeof party);
	return append_line("calls.txt", number, party) == 0 ? 0 : -1;
}

/* ==== cellcore (Connection Manager): the data connection is always up ==== */

typedef struct {
	uint32_t cbSize, dwParams, dwFlags, dwPriority;
	int32_t bExclusive, bDisabled;
	unsigned char guidDestNet[16];
	void *hWnd;
	uint32_t uMsg;
	intptr_t lParam;
	uint32_t ulMaxCost, ulMinRcvBw, ulMaxConnLatency;
} CONNMGR_CONNECTIONINFO;

#define CONNMGR_STATUS_CONNECTED 0x10
#define CONNMGR_STATUS_DISCONNECTED 0x20
#define MAX_CONNECTIONS 64
#define E_INVALIDARG ((int)0x80070057)
#define E_OUTOFMEMORY ((int)0x8007000E)

static int connection_status[MAX_CONNECTIONS + 1];

int ConnMgrEstablishConnection(CONNMGR_CONNECTIONINFO *info, intptr_t *handle)
{
	for (int h = 1; h <= MAX_CONNECTIONS; h++)
		if (connection_status[h] == 0) {
			connection_status[h] = CONNMGR_STATUS_CONNECTED;
			*handle = h;
			return 0;
		}
	return E_OUTOFMEMORY;
}

int ConnMgrEstablishConnectionSync(CONNMGR_CONNECTIONINFO *info, intptr_t *handle, int timeout, int *status)
{
	int hr = ConnMgrEstablishConnection(info, handle);
	*status = hr == 0 ? CONNMGR_STATUS_CONNECTED : CONNMGR_STATUS_DISCONNECTED;
	return hr;
}

int ConnMgrConnectionStatus(intptr_t handle, int *status)
{
	if (handle < 1 || handle > MAX_CONNECTIONS || connection_status[handle] == 0)
		return E_INVALIDARG;
	*status = connection_status[handle];
	return 0;
}

int ConnMgrReleaseConnection(intptr_t handle, int cache)
{
	if (handle < 1 || handle > MAX_CONNECTIONS || connection_status[handle] == 0)
		return E_INVALIDARG;
	connection_status[handle] = 0;
	return 0;
}

/* ==== wzcsapi (wireless zero configuration): no wireless adapter ==== */

typedef struct { uint32_t dwNumIntfs; void *pIntfs; } INTFS_KEY_TABLE;

typedef struct {
	uint32_t Length, dwCtlFlags;
	unsigned char MacAddress[8];
	uint32_t SsidLength;
	unsigned char Ssid[32];
	uint32_t Privacy;
	int32_t Rssi;
	uint32_t NetworkTypeInUse, Configuration[8], InfrastructureMode;
	unsigned char SupportedRates[8];
	uint32_t KeyIndex, KeyLength;
	unsigned char KeyMaterial[32];
	uint32_t AuthenticationMode;
	uint32_t dwUserDataLen;
	void *pUserData;
} WZC_WLAN_CONFIG;

#define ERROR_FILE_NOT_FOUND 2

uint32_t WZCEnumInterfaces(const char *server, INTFS_KEY_TABLE *table)
{
	table->dwNumIntfs = 0;
	table->pIntfs = NULL;
	return 0;
}

uint32_t WZCQueryInterface(const char *server, uint32_t in_flags, void *intf, uint32_t *out_flags)
{
	*out_flags = 0;
	return ERROR_FILE_NOT_FOUND;
}

uint32_t WZCSetInterface(const char *server, uint32_t in_flags, void *intf, void *out_flags)
{
	return ERROR_FILE_NOT_FOUND;
}

/* Entries from this stand-in own no memory. */
void WZCDeleteIntfObj(void *intf)
{
}

/* A WEP key typed as text: its characters are the key bytes. */
void WZCPassword2Key(WZC_WLAN_CONFIG *config, const char *password)
{
	size_t n = strlen(password);
	if (n > sizeof config->KeyMaterial)
		n = sizeof config->KeyMaterial;
	memset(config->KeyMaterial, 0, sizeof config->KeyMaterial);
	memcpy(config->KeyMaterial, password, n);
	config->KeyLength = (uint32_t)n;
}
