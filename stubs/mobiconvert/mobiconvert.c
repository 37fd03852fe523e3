/* Stands in for the native mobiconvert.dll that IndexCommons' MobiConverter calls:
 * int ConvertMobiToEpub(byte[] buf, long len, out IntPtr outBuf, out long outLen).
 * Writes the MOBI/AZW bytes to a temporary folder, runs Debian's `mobitool -e` (libmobi-tools)
 * there, and hands the EPUB back in a malloc'd buffer (freed by Marshal.FreeHGlobal, i.e. free()).
 * Returns 0 on success; anything else means no EPUB (outBuf NULL, outLen 0). */
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <spawn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <sys/wait.h>
#include <unistd.h>

extern char **environ;

static int write_all(const char *path, const unsigned char *buf, int64_t len)
{
    int fd = open(path, O_WRONLY | O_CREAT | O_TRUNC, 0600);
    if (fd < 0) return -1;
    while (len > 0) {
        ssize_t n = write(fd, buf, len > (1 << 30) ? (1 << 30) : (size_t)len);
        if (n <= 0) { close(fd); return -1; }
        buf += n; len -= n;
    }
    return close(fd);
}

static int read_all(const char *path, void **out, int64_t *outLen)
{
    FILE *f = fopen(path, "rb");
    if (!f) return -1;
    struct stat st;
    if (fstat(fileno(f), &st) != 0 || st.st_size <= 0) { fclose(f); return -1; }
    unsigned char *data = malloc((size_t)st.st_size);
    if (!data || fread(data, 1, (size_t)st.st_size, f) != (size_t)st.st_size) { free(data); fclose(f); return -1; }
    fclose(f);
    *out = data;
    *outLen = st.st_size;
    return 0;
}

/* Runs mobitool -e -o dir file with its output silenced; 0 when it exited with 0. */
static int run_mobitool(const char *dir, const char *file)
{
    posix_spawn_file_actions_t actions;
    posix_spawn_file_actions_init(&actions);
    posix_spawn_file_actions_addopen(&actions, 0, "/dev/null", O_RDONLY, 0);
    posix_spawn_file_actions_addopen(&actions, 1, "/dev/null", O_WRONLY, 0);
    posix_spawn_file_actions_addopen(&actions, 2, "/dev/null", O_WRONLY, 0);
    char *argv[] = { "mobitool", "-e", "-o", (char *)dir, (char *)file, NULL };
    pid_t pid;
    int rc = posix_spawnp(&pid, "mobitool", &actions, NULL, argv, environ);
    posix_spawn_file_actions_destroy(&actions);
    if (rc != 0) return -1;
    int status;
    while (waitpid(pid, &status, 0) < 0)
        if (errno != EINTR) return -1;
    return WIFEXITED(status) && WEXITSTATUS(status) == 0 ? 0 : -1;
}

int ConvertMobiToEpub(const unsigned char *buf, int64_t len, void **outBuf, int64_t *outLen)
{
    *outBuf = NULL;
    *outLen = 0;
    if (!buf || len <= 0) return 1;

    const char *tmp = getenv("TMPDIR");
    char dir[4096], in[4200], path[4400];
    snprintf(dir, sizeof dir, "%s/mobiconvert.XXXXXX", tmp && *tmp ? tmp : "/tmp");
    if (!mkdtemp(dir)) return 2;
    snprintf(in, sizeof in, "%s/book.mobi", dir);

    int result = 3;
    if (write_all(in, buf, len) == 0 && run_mobitool(dir, in) == 0) {
        snprintf(path, sizeof path, "%s/book.epub", dir);
        result = read_all(path, outBuf, outLen) == 0 ? 0 : 4;
    }

    /* Remove whatever mobitool left in the folder, then the folder. */
    DIR *d = opendir(dir);
    struct dirent *e;
    while (d && (e = readdir(d))) {
        if (strcmp(e->d_name, ".") == 0 || strcmp(e->d_name, "..") == 0) continue;
        snprintf(path, sizeof path, "%s/%s", dir, e->d_name);
        unlink(path);
    }
    if (d) closedir(d);
    rmdir(dir);
    return result;
}
