/* Stand-in do driver do sensor CAMA (SPL_ASO15.dll): o dedo no sensor é a imagem BMP que SPL_ASO15_DEDO nomeia. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>

#define TAM_TEMPLATE 498
#define COLUNAS 23
#define MAX_DIGITAIS 20000
#define ESCURO 32

#define OK 0
#define ERRO -1
#define JA_INICIADO -8
#define SEM_DEDO -10
#define NAO_IDENTIFICADO -17

typedef struct { uint32_t usuario; uint8_t dedo; unsigned char t[TAM_TEMPLATE]; } Digital;

static int iniciado = 0;
static int largura = 0, altura = 0;
static unsigned char *imagem = NULL; /* níveis de cinza, linha 0 no topo */
static Digital banco[MAX_DIGITAIS];
static int total = 0;

static uint32_t le32(const unsigned char *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }

/* Lê um BMP sem compressão de 8, 24 ou 32 bits em níveis de cinza. */
static int le_bmp(const char *arquivo)
{
    FILE *f = fopen(arquivo, "rb");
    if (!f) return SEM_DEDO;
    fseek(f, 0, SEEK_END);
    long tam = ftell(f);
    fseek(f, 0, SEEK_SET);
    unsigned char *d = malloc(tam > 54 ? tam : 54);
    long lidos = fread(d, 1, tam, f);
    fclose(f);
    int ret = ERRO;
    if (lidos == tam && tam >= 54 && d[0] == 'B' && d[1] == 'M') {
        uint32_t inicio = le32(d + 10), cabecalho = le32(d + 14);
        int w = (int)le32(d + 18), h = (int)le32(d + 22), bits = d[28] | d[29] << 8;
        int topo = h < 0;
        if (topo) h = -h;
        long linha = ((long)w * bits + 31) / 32 * 4;
        if (w > 0 && h > 0 && (bits == 8 || bits == 24 || bits == 32) && inicio + linha * h <= (unsigned long)tam) {
            unsigned char *img = malloc((size_t)w * h);
            const unsigned char *paleta = d + 14 + cabecalho;
            for (int y = 0; y < h; y++) {
                const unsigned char *p = d + inicio + linha * (topo ? y : h - 1 - y);
                for (int x = 0; x < w; x++) {
                    const unsigned char *c = bits == 8 ? paleta + 4 * p[x] : p + x * (bits / 8);
                    img[y * w + x] = (unsigned char)((c[2] * 299 + c[1] * 587 + c[0] * 114) / 1000);
                }
            }
            free(imagem);
            imagem = img; largura = w; altura = h;
            ret = OK;
        }
    }
    free(d);
    return ret;
}

static double diferenca(const unsigned char *a, const unsigned char *b)
{
    long soma = 0;
    for (int i = 1; i < TAM_TEMPLATE; i++) soma += abs(a[i] - b[i]);
    return (double)soma / (TAM_TEMPLATE - 1);
}

/* Nível 1 aceita a maior diferença média, nível 9 a menor. */
static double tolerancia(unsigned char nivel)
{
    if (nivel < 1) nivel = 1;
    if (nivel > 9) nivel = 9;
    return 4 * (10 - nivel);
}

int SFEP_Initialize(void) { if (iniciado) return JA_INICIADO; iniciado = 1; return OK; }
int SFEP_Uninitialize(void) { iniciado = 0; return OK; }
int SFEP_SetDatabasePath(const char *caminho) { (void)caminho; return OK; }
int SFEP_SetConfig(void *janela) { (void)janela; return OK; }
int SFEP_RemoveAll(void) { total = 0; return OK; }
int SFEP_GetEnrollCount(void) { return total; }

int SFEP_IsFingerPress(void)
{
    const char *arquivo = getenv("SPL_ASO15_DEDO");
    FILE *f = arquivo ? fopen(arquivo, "rb") : NULL;
    if (f) fclose(f);
    return f != NULL;
}

int SFEP_CaptureFingerImage(unsigned int timeOut)
{
    (void)timeOut;
    const char *arquivo = getenv("SPL_ASO15_DEDO");
    return arquivo ? le_bmp(arquivo) : SEM_DEDO;
}

int SFEP_GetBrightness(unsigned char *brilho)
{
    long soma = 0;
    for (long i = 0; i < (long)largura * altura; i++) soma += imagem[i];
    *brilho = largura ? (unsigned char)(soma / ((long)largura * altura)) : 0;
    return OK;
}

/* Grava a imagem atual como BMP de 24 bits no tamanho pedido. */
int SFEP_CurrentSaveBMP(const char *arquivo, int w, int h)
{
    if (!imagem || w <= 0 || h <= 0) return ERRO;
    FILE *f = fopen(arquivo, "wb");
    if (!f) return ERRO;
    long linha = ((long)w * 3 + 3) / 4 * 4, dados = linha * h;
    unsigned char cab[54] = {'B', 'M'};
    uint32_t campos[][2] = {{2, 54 + dados}, {10, 54}, {14, 40}, {18, w}, {22, h}, {34, dados}};
    for (int i = 0; i < 6; i++)
        for (int b = 0; b < 4; b++) cab[campos[i][0] + b] = campos[i][1] >> (8 * b);
    cab[26] = 1; cab[28] = 24;
    fwrite(cab, 1, 54, f);
    unsigned char *l = calloc(linha, 1);
    for (int y = h - 1; y >= 0; y--) {
        for (int x = 0; x < w; x++)
            memset(l + 3 * x, imagem[(long)y * altura / h * largura + (long)x * largura / w], 3);
        fwrite(l, 1, linha, f);
    }
    free(l);
    fclose(f);
    return OK;
}

/* Um byte de cabeçalho e, em seguida, a média de cinza de cada célula de uma grade sobre a imagem (0 se escura). */
int SFEP_CreateTemplate(unsigned char *t)
{
    if (!imagem) return ERRO;
    int linhas = (TAM_TEMPLATE - 1 + COLUNAS - 1) / COLUNAS;
    t[0] = 1;
    for (int i = 0; i < TAM_TEMPLATE - 1; i++) {
        int cx = i % COLUNAS, cy = i / COLUNAS;
        int x0 = cx * largura / COLUNAS, x1 = (cx + 1) * largura / COLUNAS;
        int y0 = cy * altura / linhas, y1 = (cy + 1) * altura / linhas;
        if (x1 <= x0) x1 = x0 + 1;
        if (y1 <= y0) y1 = y0 + 1;
        long soma = 0;
        for (int y = y0; y < y1; y++)
            for (int x = x0; x < x1; x++) soma += imagem[(long)y * largura + x];
        long media = soma / ((long)(x1 - x0) * (y1 - y0));
        t[1 + i] = (unsigned char)(media < ESCURO ? 0 : media);
    }
    return OK;
}

/* Junta as três capturas que vêm em sequência (498 bytes cada) em um template pela média. */
int SFEP_GetTemplateForRegister(const unsigned char *t3, unsigned char *t)
{
    t[0] = t3[0];
    for (int i = 1; i < TAM_TEMPLATE; i++)
        t[i] = (unsigned char)((t3[i] + t3[TAM_TEMPLATE + i] + t3[2 * TAM_TEMPLATE + i]) / 3);
    return OK;
}

int SFEP_Match2Template(const unsigned char *a, const unsigned char *b, unsigned char nivel)
{
    return diferenca(a, b) <= tolerancia(nivel) ? OK : NAO_IDENTIFICADO;
}

int SFEP_Enroll(const unsigned char *t, uint32_t *usuario, uint8_t *dedo, uint8_t *duplicado)
{
    int i = 0;
    while (i < total && !(banco[i].usuario == *usuario && banco[i].dedo == *dedo)) i++;
    if (i == MAX_DIGITAIS) return ERRO;
    if (i == total) total++;
    banco[i].usuario = *usuario;
    banco[i].dedo = *dedo;
    memcpy(banco[i].t, t, TAM_TEMPLATE);
    *duplicado = 0;
    return OK;
}

int SFEP_Identify(const unsigned char *t, uint32_t *usuario, uint8_t *dedo, uint8_t *amostra, unsigned char nivel)
{
    int melhor = -1;
    double limite = tolerancia(nivel), menor = 0;
    for (int i = 0; i < total; i++) {
        double d = diferenca(t, banco[i].t);
        if (d <= limite && (melhor < 0 || d < menor)) { melhor = i; menor = d; }
    }
    if (melhor < 0) return NAO_IDENTIFICADO;
    *usuario = banco[melhor].usuario;
    *dedo = banco[melhor].dedo;
    *amostra = 0;
    return OK;
}

int SFEP_RemoveTemplate(uint32_t usuario, uint8_t dedo)
{
    for (int i = 0; i < total; i++)
        if (banco[i].usuario == usuario && banco[i].dedo == dedo) {
            banco[i] = banco[--total];
            return OK;
        }
    return ERRO;
}
