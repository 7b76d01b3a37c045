/* Stand-in das funções de INI do kernel32 do Windows (GetPrivateProfileString, WritePrivateProfileString). */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <ctype.h>

static char *caminho(const char *arquivo)
{
    char *c = strdup(arquivo);
    for (char *p = c; *p; p++)
        if (*p == '\\') *p = '/';
    return c;
}

static char *apara(char *s)
{
    while (isspace((unsigned char)*s)) s++;
    char *f = s + strlen(s);
    while (f > s && isspace((unsigned char)f[-1])) *--f = 0;
    return s;
}

/* Devolve 1 se a linha abre a seção pedida, 0 se abre outra, -1 se não é cabeçalho de seção. */
static int secao(const char *linha, const char *nome)
{
    char tmp[1024];
    snprintf(tmp, sizeof tmp, "%s", linha);
    char *s = apara(tmp);
    if (*s != '[') return -1;
    char *f = strchr(s, ']');
    if (f) *f = 0;
    return strcasecmp(apara(s + 1), nome) == 0;
}

/* Devolve o valor se a linha traz a chave pedida. */
static char *valor(char *linha, const char *chave)
{
    char *igual = strchr(linha, '=');
    if (!igual) return NULL;
    *igual = 0;
    int achou = strcasecmp(apara(linha), chave) == 0;
    *igual = '=';
    return achou ? apara(igual + 1) : NULL;
}

int GetPrivateProfileString(const char *sec, const char *chave, const char *padrao, char *ret, int tam, const char *arquivo)
{
    char *nome = caminho(arquivo);
    FILE *f = fopen(nome, "r");
    free(nome);
    const char *achado = padrao ? padrao : "";
    char linha[1024], copia[1024];
    int dentro = 0;
    while (f && fgets(linha, sizeof linha, f)) {
        int s = secao(linha, sec);
        if (s >= 0) { dentro = s; continue; }
        char *v = dentro ? valor(linha, chave) : NULL;
        if (v) { snprintf(copia, sizeof copia, "%s", v); achado = copia; break; }
    }
    if (f) fclose(f);
    if (tam <= 0) return 0;
    snprintf(ret, tam, "%s", achado);
    return (int)strlen(ret);
}

static void acrescenta(char **saida, size_t *tam, size_t *cap, const char *texto)
{
    size_t n = strlen(texto);
    if (*tam + n + 1 > *cap) *saida = realloc(*saida, *cap = 2 * (*cap + n));
    memcpy(*saida + *tam, texto, n);
    *tam += n;
}

long WritePrivateProfileString(const char *sec, const char *chave, const char *val, const char *arquivo)
{
    char *nome = caminho(arquivo);
    FILE *f = fopen(nome, "r");
    size_t cap = 4096, tam = 0;
    char *saida = malloc(cap), linha[1024], copia[1024], nova[1200];
    int dentro = 0, achouSecao = 0, gravado = 0;
    snprintf(nova, sizeof nova, "%s=%s\n", chave, val ? val : "");
    while (f && fgets(linha, sizeof linha, f)) {
        snprintf(copia, sizeof copia, "%s", linha);
        int s = secao(linha, sec);
        if (s >= 0) {
            if (dentro && !gravado) { acrescenta(&saida, &tam, &cap, nova); gravado = 1; }
            dentro = s;
            achouSecao |= s;
        } else if (dentro && !gravado && valor(copia, chave)) {
            acrescenta(&saida, &tam, &cap, nova);
            gravado = 1;
            continue;
        }
        acrescenta(&saida, &tam, &cap, linha);
    }
    if (f) fclose(f);
    if (!gravado) {
        if (tam > 0 && saida[tam - 1] != '\n') acrescenta(&saida, &tam, &cap, "\n");
        if (!achouSecao) { snprintf(linha, sizeof linha, "[%s]\n", sec); acrescenta(&saida, &tam, &cap, linha); }
        acrescenta(&saida, &tam, &cap, nova);
    }
    f = fopen(nome, "w");
    free(nome);
    if (f) { fwrite(saida, 1, tam, f); fclose(f); }
    free(saida);
    return f != NULL;
}
