/*
 * Stand-in for PXCadSpools.exe, the DXF exporter that invdbcon.generateFile starts, which can't be
 * had here. Usage: PXCadSpools.exe jobfile. It reads the job (PZ, MO model, SS sizes, SZ sizes,
 * FL, PH folder, END) and writes into the PH folder one .dxf file for each size asked (SS, else
 * SZ, comma separated), or one for the base size when none is named ("T", "S" or empty: it has no
 * database to list a set's sizes). Backslashes in paths are read as '/'. A native program, so that
 * the process is listed under its own name while generateFile waits for it.
 */
#include <stdio.h>
#include <string.h>

static void slash(char *s)
{
    for (; *s; s++)
        if (*s == '\\')
            *s = '/';
}

static int scrivi(const char *folder, const char *model, const char *size)
{
    char path[4096];
    snprintf(path, sizeof path, "%s/%s%s%s.dxf", folder, model, *size ? "_" : "", size);
    FILE *f = fopen(path, "w");
    if (!f)
        return 1;
    fprintf(f, "  0\nSECTION\n  2\nENTITIES\n  0\nTEXT\n  8\n1\n 10\n0.0\n 20\n0.0\n 40\n10.0\n  1\n%s %s\n"
               "  0\nENDSEC\n  0\nEOF\n", model, *size ? size : "base");
    fclose(f);
    return 0;
}

int main(int argc, char **argv)
{
    char line[4096], model[4096] = "", ss[4096] = "", sz[4096] = "", folder[4096] = "";
    if (argc != 2) {
        fprintf(stderr, "usage: PXCadSpools.exe jobfile\n");
        return 2;
    }
    slash(argv[1]);
    FILE *job = fopen(argv[1], "r");
    if (!job) {
        perror(argv[1]);
        return 1;
    }
    while (fgets(line, sizeof line, job)) {
        line[strcspn(line, "\r\n")] = 0;
        char *value = strlen(line) > 3 ? line + 3 : "";
        if (!strncmp(line, "MO", 2)) snprintf(model, sizeof model, "%s", value);
        else if (!strncmp(line, "SS", 2)) snprintf(ss, sizeof ss, "%s", value);
        else if (!strncmp(line, "SZ", 2)) snprintf(sz, sizeof sz, "%s", value);
        else if (!strncmp(line, "PH", 2)) snprintf(folder, sizeof folder, "%s", value);
    }
    fclose(job);
    slash(folder);
    char *sizes = *ss ? ss : sz;
    int errors = 0, written = 0;
    if (strcmp(sizes, "T") && strcmp(sizes, "S"))
        for (char *s = strtok(sizes, ","); s; s = strtok(NULL, ","), written++)
            errors += scrivi(folder, model, s);
    if (!written)
        errors += scrivi(folder, model, "");
    return errors ? 1 : 0;
}
