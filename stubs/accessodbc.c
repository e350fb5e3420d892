/*
 * Stand-in for the Microsoft Access ODBC driver (Jet), which Linux does not have. Registered as
 * "Microsoft Access Driver (*.mdb)", it hands every call to Debian's SQLite ODBC driver, so each
 * .mdb/.lan file here is an SQLite file. It is linked against that driver: every entry point it
 * does not define itself is found there. It changes only what SQLite would read otherwise:
 *  - connecting: the DBQ= key becomes Database=, with the path's Windows backslashes read as
 *    slashes (and a missing file is not created);
 *  - SQL text: Jet's #...# date literals outside quoted text become quoted text, and
 *    "select top n ..." becomes the same select with "limit n" at the end of its own parentheses.
 */
#include <ctype.h>
#include <dlfcn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sql.h>
#include <sqlext.h>

/* the SQLite ODBC driver's path: start.sh gives the installed one */
#ifndef SQLITE_ODBC
#error "compile with -DSQLITE_ODBC='\"path of libsqlite3odbc.so\"'"
#endif

static void *real(const char *name)
{
    static void *lib = NULL;
    if (lib == NULL)
        lib = dlopen(SQLITE_ODBC, RTLD_NOW);
    return lib ? dlsym(lib, name) : NULL;
}

static char *copy_text(SQLCHAR *text, SQLINTEGER len)
{
    size_t n = (len == SQL_NTS) ? strlen((char *) text) : (size_t) len;
    char *s = malloc(n + 1);
    memcpy(s, text, n);
    s[n] = 0;
    return s;
}

/* Is the word at s (case ignored) and not part of a longer word? */
static int word_at(const char *s, const char *word)
{
    size_t n = strlen(word);
    return strncasecmp(s, word, n) == 0 && !isalnum((unsigned char) s[n]) && s[n] != '_';
}

/* Jet's SQL turned into SQLite's; the result is to be freed. */
static char *translate(const char *in)
{
    size_t n = strlen(in);
    char *out = malloc(n * 2 + 64);
    /* per parenthesis depth: the "limit n" still to be added where that group ends */
    char limits[64][24];
    int depth = 0, i = 0, o = 0;
    memset(limits, 0, sizeof(limits));

    while (in[i]) {
        char c = in[i];
        if (c == '\'') {                                /* quoted text is copied as it is */
            out[o++] = in[i++];
            while (in[i]) {
                if (in[i] == '\'' && in[i + 1] == '\'') {
                    out[o++] = in[i++];
                } else if (in[i] == '\'') {
                    break;
                }
                out[o++] = in[i++];
            }
            if (in[i])
                out[o++] = in[i++];
        } else if (c == '#' && strchr(in + i + 1, '#')) {   /* #date# */
            const char *end = strchr(in + i + 1, '#');
            int len = (int) (end - (in + i + 1));
            out[o++] = '\'';
            memcpy(out + o, in + i + 1, len);
            o += len;
            out[o++] = '\'';
            i += len + 2;
        } else if (c == '(') {
            if (depth < 63)
                limits[++depth][0] = 0;
            out[o++] = in[i++];
        } else if (c == ')') {
            if (depth > 0) {
                o += sprintf(out + o, "%s", limits[depth]);
                depth--;
            }
            out[o++] = in[i++];
        } else if (word_at(in + i, "select") && (i == 0 || !isalnum((unsigned char) in[i - 1]))) {
            int j = i + 6, k;
            memcpy(out + o, in + i, 6);
            o += 6;
            i += 6;
            while (isspace((unsigned char) in[j]))
                j++;
            if (word_at(in + j, "top")) {
                j += 3;
                while (isspace((unsigned char) in[j]))
                    j++;
                k = j;
                while (isdigit((unsigned char) in[k]))
                    k++;
                if (k > j && k - j < 10) {
                    snprintf(limits[depth], sizeof(limits[depth]), " limit %.*s", k - j, in + j);
                    i = k;
                }
            }
        } else {
            out[o++] = in[i++];
        }
    }
    o += sprintf(out + o, "%s", limits[0]);
    out[o] = 0;
    return out;
}

/* SQLExecDirect or SQLPrepare of the SQLite driver, given the translated text */
static SQLRETURN translated(const char *name, SQLHSTMT stmt, SQLCHAR *text, SQLINTEGER len)
{
    SQLRETURN (*f)(SQLHSTMT, SQLCHAR *, SQLINTEGER) = real(name);
    char *in = copy_text(text, len), *sql = translate(in);
    SQLRETURN ret = f(stmt, (SQLCHAR *) sql, SQL_NTS);
    free(in);
    free(sql);
    return ret;
}

SQLRETURN SQL_API SQLExecDirect(SQLHSTMT stmt, SQLCHAR *text, SQLINTEGER len)
{
    return translated("SQLExecDirect", stmt, text, len);
}

SQLRETURN SQL_API SQLPrepare(SQLHSTMT stmt, SQLCHAR *text, SQLINTEGER len)
{
    return translated("SQLPrepare", stmt, text, len);
}

SQLRETURN SQL_API SQLDriverConnect(SQLHDBC dbc, SQLHWND wnd, SQLCHAR *in, SQLSMALLINT inlen,
                                   SQLCHAR *out, SQLSMALLINT outmax, SQLSMALLINT *outlen, SQLUSMALLINT completion)
{
    SQLRETURN (*f)(SQLHDBC, SQLHWND, SQLCHAR *, SQLSMALLINT, SQLCHAR *, SQLSMALLINT, SQLSMALLINT *, SQLUSMALLINT) =
        real("SQLDriverConnect");
    char *conn = copy_text(in, inlen == SQL_NTS ? SQL_NTS : inlen);
    char *sql = malloc(strlen(conn) + 64);
    int i, o = 0, dbq = 0;
    for (i = 0; conn[i]; i++) {
        if ((i == 0 || conn[i - 1] == ';') && strncasecmp(conn + i, "DBQ=", 4) == 0) {
            o += sprintf(sql + o, "Database=");
            i += 3;
            dbq = 1;
        } else {
            dbq = dbq && conn[i] != ';';
            sql[o++] = (dbq && conn[i] == '\\') ? '/' : conn[i];
        }
    }
    sprintf(sql + o, "%sNoCreat=1;Timeout=30000;", (o > 0 && sql[o - 1] != ';') ? ";" : "");
    SQLRETURN ret = f(dbc, wnd, (SQLCHAR *) sql, SQL_NTS, out, outmax, outlen, completion);
    free(conn);
    free(sql);
    return ret;
}
