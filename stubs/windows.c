/*
 * Stand-in for Windows, for running OneFile under Mono on a machine without it. This is not
 * Windows: it holds only the ADVAPI32 and kernel32 entry points that the desktop code calls.
 * - The registry is a text file named by the REGISTRY_FILE environment variable, with
 *   [HKEY_LOCAL_MACHINE\Software\...] sections and name=value lines. Key and value names are
 *   compared case-insensitively, and every value is a REG_SZ.
 * - The Windows folder is the WINDIR environment variable.
 * - CreateProcessW starts a .exe with mono and anything else with /bin/sh, without waiting.
 * Strings are UTF-16, as Windows passes them. Built as libADVAPI32.so and preloaded by stubs/windows.
 */
#include <errno.h>
#include <iconv.h>
#include <spawn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/types.h>
#include <unistd.h>

#define ERROR_FILE_NOT_FOUND	2
#define ERROR_MORE_DATA			234
#define HKEY_LOCAL_MACHINE		0x80000002u
#define REG_SZ					1

extern char **environ;

typedef struct
{
	void		*hProcess;
	void		*hThread;
	int32_t		dwProcessId;
	int32_t		dwThreadId;
} PROCESS_INFORMATION;

/* Converts len bytes of in from one encoding to another; returns the bytes written to out, after which a 2-byte NUL stands */
static size_t Convert(const char *to, const char *from, const char *in, size_t len, char *out, size_t size)
{
	iconv_t cd = iconv_open(to, from);
	char *src = (char *)in, *dst = out;
	size_t left = size - 2;

	iconv(cd, &src, &len, &dst, &left);
	iconv_close(cd);
	dst[0] = dst[1] = 0;
	return dst - out;
}

/* UTF-16 to UTF-8 */
static char *Narrow(const uint16_t *wide, char *out, size_t size)
{
	size_t len = 0;

	while (wide[len])
		len++;
	Convert("UTF-8", "UTF-16LE", (const char *)wide, 2 * len, out, size);
	return out;
}

/* Finds name in the section key of the registry file and copies its value; with name NULL it only checks that the section exists */
static int Lookup(const char *key, const char *name, char *value, size_t size)
{
	const char *path = getenv("REGISTRY_FILE");
	FILE *f = path ? fopen(path, "r") : NULL;
	char line[4096], *eq;
	int inKey = 0, result = ERROR_FILE_NOT_FOUND;

	if (f == NULL)
		return result;
	while (result != 0 && fgets(line, sizeof line, f))
	{
		line[strcspn(line, "\r\n")] = 0;
		eq = strchr(line, '=');
		if (line[0] == '[')
		{
			line[strcspn(line, "]")] = 0;
			inKey = strcasecmp(line + 1, key) == 0;
			if (inKey && name == NULL)
				result = 0;
		}
		else if (inKey && name && eq)
		{
			*eq = 0;
			if (strcasecmp(line, name) == 0)
			{
				snprintf(value, size, "%s", eq + 1);
				result = 0;
			}
		}
	}
	fclose(f);
	return result;
}

/* The key handle is the key's full name */
int RegOpenKeyExW(uint32_t hKey, const uint16_t *lpSubKey, int ulOptions, int samDesired, char **phkResult)
{
	char subKey[1024], key[1100];
	int result;

	if (hKey != HKEY_LOCAL_MACHINE)
		return ERROR_FILE_NOT_FOUND;
	snprintf(key, sizeof key, "HKEY_LOCAL_MACHINE\\%s", Narrow(lpSubKey, subKey, sizeof subKey));
	result = Lookup(key, NULL, NULL, 0);
	if (result == 0)
		*phkResult = strdup(key);
	return result;
}

/* *lpcbData counts bytes, with the terminating NUL */
int RegQueryValueExW(const char *hKey, const uint16_t *lpValueName, void *lpReserved, uint32_t *lpType, uint16_t *lpData, uint32_t *lpcbData)
{
	char name[256], value[4096];
	uint16_t wide[4096];
	uint32_t cbNeeded;
	int result = Lookup(hKey, Narrow(lpValueName, name, sizeof name), value, sizeof value);

	if (result != 0)
		return result;
	cbNeeded = Convert("UTF-16LE", "UTF-8", value, strlen(value), (char *)wide, sizeof wide) + 2;
	*lpType = REG_SZ;
	if (*lpcbData < cbNeeded)
	{
		*lpcbData = cbNeeded;
		return ERROR_MORE_DATA;
	}
	memcpy(lpData, wide, cbNeeded);
	*lpcbData = cbNeeded;
	return 0;
}

int RegCloseKey(char *hKey)
{
	free(hKey);
	return 0;
}

/* Returns the length in characters, or the size needed with the NUL when uSize is too small; 0 when WINDIR is unset */
uint32_t GetWindowsDirectoryW(uint16_t *lpBuffer, uint32_t uSize)
{
	const char *dir = getenv("WINDIR");
	uint16_t wide[1024];
	uint32_t len;

	if (dir == NULL)
		return 0;
	len = Convert("UTF-16LE", "UTF-8", dir, strlen(dir), (char *)wide, sizeof wide) / 2;
	if (len + 1 > uSize)
		return len + 1;
	memcpy(lpBuffer, wide, 2 * (len + 1));
	return len;
}

/* Non-zero on success; 0 with errno set on failure */
int CreateProcessW(const uint16_t *lpApplicationName, uint16_t *lpCommandLine, void *lpProcessAttributes,
	void *lpThreadAttributes, int bInheritHandles, int dwCreationFlags, void *lpEnvironment,
	const uint16_t *lpCurrentDirectory, void *lpStartupInfo, PROCESS_INFORMATION *lpProcessInformation)
{
	char app[1024], line[4096], *argv[256], *p, *out, *token;
	int argc = 0, quoted, result;
	/* A Windows program reads the first token of its command line as its own name; a leading blank makes that name empty */
	int bSkipName = lpCommandLine[0] != ' ' && lpCommandLine[0] != '\t';
	size_t len = strlen(Narrow(lpApplicationName, app, sizeof app));
	pid_t pid;

	for (p = app; *p; p++)
		if (*p == '\\')
			*p = '/';
	if (access(app, F_OK) != 0)
		return 0;
	argv[argc++] = len > 4 && strcasecmp(app + len - 4, ".exe") == 0 ? "mono" : "/bin/sh";
	argv[argc++] = app;

	/* The arguments are split on blanks, double quotes grouping */
	for (p = out = Narrow(lpCommandLine, line, sizeof line); *p; )
	{
		while (*p == ' ' || *p == '\t')
			p++;
		if (*p == 0)
			break;
		for (token = out, quoted = 0; *p && (quoted || (*p != ' ' && *p != '\t')); p++)
			if (*p == '"')
				quoted = !quoted;
			else
				*out++ = *p;
		if (*p)
			p++;
		*out++ = 0;
		if (bSkipName)
			bSkipName = 0;
		else if (argc < 255)
			argv[argc++] = token;
	}
	argv[argc] = NULL;

	result = posix_spawnp(&pid, argv[0], NULL, NULL, argv, environ);
	if (result != 0)
	{
		errno = result;
		return 0;
	}
	lpProcessInformation->dwProcessId = pid;
	return 1;
}
