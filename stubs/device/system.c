/*
 * Stand-in for the phone's shell and system calls in coredll that the InTheHand libraries make:
 * system sounds (MessageBeep), the program's own file name (GetModuleFileName), starting and
 * ending programs (ShellExecuteEx, OpenProcess, TerminateProcess, CloseHandle) and Pocket Streets'
 * CePimCommand. What the phone would show or play is logged to log.txt in the device folder.
 * A program is started for real when its path names an executable file inside the device folder
 * (\Windows\x.exe is <device folder>/Windows/x.exe) or, failing that, a program of this machine
 * (a path, or a name on PATH); phone programs such as poutlook.exe or tmail.exe are only logged.
 */
#include <ctype.h>
#include <signal.h>
#include <spawn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/wait.h>
#include <unistd.h>
#include "device.h"

extern char **environ;

void MessageBeep(int type)
{
	char t[16];
	snprintf(t, sizeof t, "%d", type);
	append_line("log.txt", "MessageBeep", t);
}

/* The running program: the first .exe among Mono's arguments, else the process's own file.
   Written as UTF-16 into buf (size characters); returns the characters written. */
int GetModuleFileName(void *module, wchar *buf, int size)
{
	char cmd[4096], path[4096] = "";
	FILE *f = fopen("/proc/self/cmdline", "rb");
	size_t n = f ? fread(cmd, 1, sizeof cmd - 1, f) : 0;
	if (f)
		fclose(f);
	cmd[n] = 0;
	for (char *a = cmd; a < cmd + n; a += strlen(a) + 1) {
		size_t l = strlen(a);
		if (a != cmd && l > 4 && strcasecmp(a + l - 4, ".exe") == 0 && realpath(a, path))
			break;
		path[0] = 0;
	}
	if (!path[0]) {
		ssize_t l = readlink("/proc/self/exe", path, sizeof path - 1);
		path[l > 0 ? l : 0] = 0;
	}
	if (size <= 0 || !to_utf16(path, buf, (size_t)size))
		return 0;
	int units = 0;
	while (buf[units])
		units++;
	return units;
}

/* ---- programs ---- */

typedef struct {
	uint32_t cbSize, fMask;
	void *hwnd;
	const wchar *lpVerb, *lpFile, *lpParameters, *lpDirectory;
	int32_t nShow;
	void *hInstApp, *lpIDList;
	const wchar *lpClass;
	void *hkeyClass;
	uint32_t dwHotKey;
	void *hIcon, *hProcess;
} SHELLEXECUTEINFO;

#define SEE_MASK_NOCLOSEPROCESS 0x40

/* A phone path (backslashes) as a path in the device folder. */
static void device_path(const char *phone, char *out, size_t size)
{
	snprintf(out, size, "%s/%s", device_dir(), phone[0] == '\\' || phone[0] == '/' ? phone + 1 : phone);
	for (char *p = out + strlen(device_dir()); *p; p++)
		if (*p == '\\')
			*p = '/';
}

/* A program of this machine: the path itself, or the name found on PATH. */
static void host_program(const char *file, char *out, size_t size)
{
	char dirs[4096], *save;
	snprintf(out, size, "%s", file);
	if (strchr(file, '/') || strchr(file, '\\') || !getenv("PATH"))
		return;
	snprintf(dirs, sizeof dirs, "%s", getenv("PATH"));
	for (char *d = strtok_r(dirs, ":", &save); d; d = strtok_r(NULL, ":", &save)) {
		snprintf(out, size, "%s/%s", d, file);
		if (access(out, X_OK) == 0)
			return;
	}
	snprintf(out, size, "%s", file);
}

int device_start(const char *file, const char *params)
{
	char path[1200];
	struct stat st;
	pid_t pid = 0;
	device_path(file, path, sizeof path);
	if (!(stat(path, &st) == 0 && S_ISREG(st.st_mode) && (st.st_mode & S_IXUSR)))
		host_program(file, path, sizeof path);
	if (stat(path, &st) == 0 && S_ISREG(st.st_mode) && (st.st_mode & S_IXUSR)) {
		char *argv[] = { "/bin/sh", "-c", "exec \"$0\" $1", path, (char *)params, NULL };
		if (posix_spawn(&pid, "/bin/sh", NULL, NULL, argv, environ) != 0)
			pid = 0;
	}
	return pid;
}

int ShellExecuteEx(SHELLEXECUTEINFO *sei)
{
	char *file = utf8_dup(sei->lpFile), *params = utf8_dup(sei->lpParameters);
	char *verb = utf8_dup(sei->lpVerb), line[1200];
	pid_t pid = device_start(file, params);
	snprintf(line, sizeof line, "%s%s%s", verb, *verb ? " " : "", file);
	append_line("log.txt", "ShellExecuteEx", line);
	append_line("log.txt", "  arguments", params);
	if (sei->fMask & SEE_MASK_NOCLOSEPROCESS)
		sei->hProcess = (void *)(intptr_t)pid;
	free(file), free(params), free(verb);
	return 1;
}

/* A process handle is its process id. */
void *OpenProcess(uint32_t access, int inherit, int pid)
{
	return pid > 0 && kill(pid, 0) == 0 ? (void *)(intptr_t)pid : NULL;
}

int TerminateProcess(void *process, int exit_code)
{
	pid_t pid = (pid_t)(intptr_t)process;
	char t[32];
	if (pid <= 0 || kill(pid, SIGKILL) != 0)
		return 0;
	waitpid(pid, NULL, 0);
	snprintf(t, sizeof t, "%d", (int)pid);
	append_line("log.txt", "TerminateProcess", t);
	return 1;
}

int cedb_close(uintptr_t handle);

int CloseHandle(void *handle)
{
	return cedb_close((uintptr_t)handle);
}

/* Pocket Streets: shows the PIM item(s) on the map. */
void CePimCommand(void *hwnd, int type, uint32_t count, const int *oids)
{
	char t[64];
	snprintf(t, sizeof t, "type %d oid %d", type, count ? oids[0] : 0);
	append_line("log.txt", "CePimCommand", t);
}
