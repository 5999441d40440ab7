/*
 * Stand-in for the six functions of Windows' advapi32 that Win32RegOp calls, so that a registry
 * key can be saved to a file and restored from it on Mono, where no advapi32 exists.
 * Mono keeps its registry as folders, one per key, each with a values.xml: the user store
 * $HOME/.mono/registry holds CurrentUser, the machine store ($MONO_REGISTRY_PATH, else
 * /etc/mono/registry) the other hives; sub-key folder names are lower-cased. A saved key is a
 * tar archive of its folder. Privileges are Windows' own, so the privilege calls just succeed.
 */
#include <ctype.h>
#include <spawn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/wait.h>

extern char **environ;

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_HANDLE 6
#define MAX_KEYS 256

static char *keys[MAX_KEYS];

int LookupPrivilegeValue(const char *system, const char *name, void *luid) { return 1; }

int AdjustTokenPrivileges(void *token, int disableAll, void *newState, int length, void *oldState, void *returnLength)
{
    return 1;
}

static const char *hiveFolder(uint32_t root)
{
    switch (root) {
    case 0x80000000: return "ClassesRoot";
    case 0x80000001: return "CurrentUser";
    case 0x80000002: return "LocalMachine";
    case 0x80000003: return "Users";
    case 0x80000005: return "CurrentConfig";
    }
    return NULL;
}

static int run(char *const argv[])
{
    pid_t pid;
    int status;
    if (posix_spawnp(&pid, argv[0], NULL, NULL, argv, environ) != 0 || waitpid(pid, &status, 0) < 0)
        return -1;
    return WIFEXITED(status) && WEXITSTATUS(status) == 0 ? 0 : -1;
}

/* Windows-style file name relative to the working folder: backslashes become slashes. */
static char *unixPath(const char *file)
{
    char *path = strdup(file);
    for (char *c = path; *c; c++)
        if (*c == '\\')
            *c = '/';
    return path;
}

/* HKEY is pointer-sized; a predefined root is its 32-bit value sign-extended. */
int RegOpenKeyEx(intptr_t rootKey, const char *subKey, int options, int access, intptr_t *result)
{
    uint32_t root = (uint32_t)rootKey;
    const char *hive = hiveFolder(root);
    if (hive == NULL)
        return ERROR_INVALID_HANDLE;
    const char *store = getenv(root == 0x80000001 ? "HOME" : "MONO_REGISTRY_PATH");
    char path[4096];
    if (root == 0x80000001)
        snprintf(path, sizeof path, "%s/.mono/registry/%s", store ? store : "", hive);
    else
        snprintf(path, sizeof path, "%s/%s", store ? store : "/etc/mono/registry", hive);
    struct stat st;
    if (subKey == NULL || *subKey == '\0') {
        /* A predefined root key always exists. */
        char *mkdirArgs[] = { "mkdir", "-p", path, NULL };
        run(mkdirArgs);
    } else {
        size_t length = strlen(path);
        snprintf(path + length, sizeof path - length, "/%s", subKey);
        for (char *c = path + length + 1; *c; c++)
            *c = *c == '\\' ? '/' : tolower((unsigned char)*c);
    }
    if (stat(path, &st) != 0 || !S_ISDIR(st.st_mode))
        return ERROR_FILE_NOT_FOUND;
    for (int i = 0; i < MAX_KEYS; i++)
        if (keys[i] == NULL) {
            keys[i] = strdup(path);
            *result = (intptr_t)(i + 1);
            return ERROR_SUCCESS;
        }
    return ERROR_INVALID_HANDLE;
}

static const char *keyFolder(intptr_t key)
{
    return key >= 1 && key <= MAX_KEYS ? keys[key - 1] : NULL;
}

int RegSaveKey(intptr_t key, const char *file, void *security)
{
    const char *folder = keyFolder(key);
    if (folder == NULL)
        return ERROR_INVALID_HANDLE;
    char *path = unixPath(file);
    char *tarArgs[] = { "tar", "-cf", path, "-C", (char *)folder, ".", NULL };
    int failed = run(tarArgs);
    free(path);
    return failed ? ERROR_FILE_NOT_FOUND : ERROR_SUCCESS;
}

int RegRestoreKey(intptr_t key, const char *file, int flags)
{
    const char *folder = keyFolder(key);
    if (folder == NULL)
        return ERROR_INVALID_HANDLE;
    char *path = unixPath(file);
    struct stat st;
    int failed = stat(path, &st) != 0;
    if (!failed) {
        char *clearArgs[] = { "find", (char *)folder, "-mindepth", "1", "-delete", NULL };
        char *tarArgs[] = { "tar", "-xf", path, "-C", (char *)folder, NULL };
        failed = run(clearArgs) || run(tarArgs);
    }
    free(path);
    return failed ? ERROR_FILE_NOT_FOUND : ERROR_SUCCESS;
}

int RegCloseKey(intptr_t key)
{
    if (keyFolder(key) == NULL)
        return ERROR_INVALID_HANDLE;
    free(keys[key - 1]);
    keys[key - 1] = NULL;
    return ERROR_SUCCESS;
}
