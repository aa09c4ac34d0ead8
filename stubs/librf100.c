/* Stand-in for the reader's driver librf100.dll: no USB, no reader. One reader at index 0, with an
   M1 1K card and a UL card lying on it, all kept in memory for the life of the process. */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

typedef unsigned char u8;
typedef void (*notify_fn)(uintptr_t wParam, uintptr_t lParam);

#define HANDLE ((void *)0x100)
#define INVALID ((void *)-1)
#define OK(h) ((h) == HANDLE && opened)

static int plugged = 1, opened, halted, m1_sel, ul_sel, auth_page = -1;
static notify_fn notify;
static u8 eeprom[256], m1[64][16], ul[16][4];

static u8 bcc(const u8 *p, int n)
{
    u8 x = 0;
    while (n--)
        x ^= *p++;
    return x;
}

__attribute__((constructor)) static void cards(void)
{
    static const u8 m1_snr[4] = { 0x5A, 0x3C, 0x91, 0x0E }, maker[11] = { 0x08, 0x04, 0x00, 0x62, 0x63 };
    static const u8 ul_snr[7] = { 0x04, 0x6B, 0x1F, 0x72, 0xA3, 0x40, 0x80 };
    memcpy(m1[0], m1_snr, 4);
    m1[0][4] = bcc(m1_snr, 4);
    memcpy(m1[0] + 5, maker, 11);
    for (int page = 0; page < 16; page++)
    {
        memset(m1[page * 4 + 3], 0xFF, 16); /* key A, access bytes FF 07 80 69, key B */
        memcpy(m1[page * 4 + 3] + 6, "\xFF\x07\x80\x69", 4);
    }
    memcpy(ul[0], ul_snr, 3);
    ul[0][3] = bcc(ul_snr, 3);
    memcpy(ul[1], ul_snr + 3, 4);
}

static void drop(void)
{
    m1_sel = ul_sel = 0;
    auth_page = -1;
}

void rf_about(u8 *about) { strcpy((char *)about, "librf100 stand-in: a reader and two cards in memory"); }
void rf_version(u8 *version) { strcpy((char *)version, "stand-in 1.0"); }

void *rf_open(int index, short V_ID, short P_ID)
{
    if (index != 0 || !plugged)
        return INVALID;
    opened = 1;
    return HANDLE;
}

int rf_close(void *h)
{
    if (!OK(h))
        return 0;
    opened = 0;
    return 1;
}

void rf_RegDevNotify(void *hwnd, short V_ID, short P_ID, notify_fn func) { notify = func; }

void rf_UnregDevNotify(void *hwnd, short V_ID, short P_ID, notify_fn func)
{
    if (func == notify)
        notify = 0;
}

void stub_plug(int p)
{
    plugged = p;
    if (!p)
        opened = 0;
    if (notify)
        notify(p ? 0x8000 : 0x8004, 0);
}

u8 rf_beep(void *h, short msTime)
{
    if (!OK(h))
        return 1;
    fprintf(stderr, "reader stand-in: beep for %d ms\n", msTime);
    return 0;
}

u8 rf_ledon(void *h, u8 led, short msTime)
{
    if (!OK(h))
        return 1;
    fprintf(stderr, "reader stand-in: LED %d lit for %d ms\n", led, msTime);
    return 0;
}

u8 rf_rduid(void *h, u8 *uid)
{
    if (!OK(h))
        return 1;
    memcpy(uid, m1[0], 4);
    return 0;
}

static int eeprom_bad(void *h, int addr, int len) { return !OK(h) || addr < 0 || len < 0 || addr + len > 256; }

u8 rf_eeprom_rd(void *h, int addr, u8 *dat, int len)
{
    if (eeprom_bad(h, addr, len))
        return 1;
    memcpy(dat, eeprom + addr, len);
    return 0;
}

u8 rf_eeprom_wr(void *h, int addr, u8 *dat, int len)
{
    if (eeprom_bad(h, addr, len))
        return 1;
    memcpy(eeprom + addr, dat, len);
    return 0;
}

u8 rf_ResetA(void *h)
{
    if (!OK(h))
        return 1;
    halted = 0;
    drop();
    return 0;
}

u8 rf_RequestA(void *h, u8 req_code, u8 *pTagType)
{
    if (!OK(h) || (req_code != 0x26 && req_code != 0x52) || (halted && req_code != 0x52))
        return 1;
    halted = 0;
    pTagType[0] = 0x04;
    pTagType[1] = 0x00;
    return 0;
}

u8 rf_M1AddrA(u8 page, u8 block) { return page * 4 + block; }

u8 rf_M1AnticollA(void *h, u8 *pSnr)
{
    if (!OK(h) || halted)
        return 1;
    memcpy(pSnr, m1[0], 4);
    return 0;
}

u8 rf_M1SelectA(void *h, u8 *pSnr)
{
    if (!OK(h) || halted || memcmp(pSnr, m1[0], 4))
        return 1;
    m1_sel = 1;
    return 0;
}

u8 rf_M1HaltA(void *h)
{
    if (!OK(h))
        return 1;
    halted = 1;
    drop();
    return 0;
}

u8 rf_M1AuthStateA(void *h, u8 auth_mode, u8 page, u8 *pKey, u8 *pSnr)
{
    auth_page = -1;
    if (!OK(h) || !m1_sel || page > 15 || memcmp(pSnr, m1[0], 4) || (auth_mode != 0x60 && auth_mode != 0x61)
        || memcmp(pKey, m1[page * 4 + 3] + (auth_mode == 0x60 ? 0 : 10), 6))
        return 1;
    auth_page = page;
    return 0;
}

/* A block of the authenticated page. */
static int block_ok(void *h, u8 addr) { return OK(h) && m1_sel && auth_page >= 0 && addr / 4 == auth_page; }

u8 rf_M1ReadA(void *h, u8 addr, u8 *pBuff)
{
    if (!block_ok(h, addr))
        return 1;
    memcpy(pBuff, m1[addr], 16);
    return 0;
}

u8 rf_M1WriteA(void *h, u8 addr, u8 *pBuff)
{
    if (!block_ok(h, addr) || addr == 0)
        return 1;
    memcpy(m1[addr], pBuff, 16);
    return 0;
}

u8 rf_M1WriteConfA(void *h, u8 page, u8 *pPswA, u8 *pPswB, u8 *pConfig)
{
    if (!OK(h) || !m1_sel || page != auth_page)
        return 1;
    memcpy(m1[page * 4 + 3], pPswA, 6);
    memcpy(m1[page * 4 + 3] + 6, pConfig, 4);
    memcpy(m1[page * 4 + 3] + 10, pPswB, 6);
    return 0;
}

/* Value blocks: value, ~value, value (4 bytes each, little-endian), then addr, ~addr, addr, ~addr. */
static int value_ok(void *h, u8 addr) { return block_ok(h, addr) && addr != 0 && addr % 4 != 3; }

static uint32_t le(const u8 *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }

static void value_put(u8 addr, uint32_t v)
{
    u8 *b = m1[addr];
    for (int i = 0; i < 4; i++)
    {
        b[i] = b[i + 8] = v >> 8 * i;
        b[i + 4] = ~b[i];
    }
    b[12] = b[14] = addr;
    b[13] = b[15] = ~addr;
}

static int value_get(void *h, u8 addr, uint32_t *v)
{
    u8 *b = m1[addr];
    if (!value_ok(h, addr))
        return 1;
    for (int i = 0; i < 4; i++)
        if (b[i] != b[i + 8] || (u8)~b[i] != b[i + 4])
            return 1;
    if (b[12] != b[14] || b[13] != b[15] || (u8)~b[12] != b[13])
        return 1;
    *v = le(b);
    return 0;
}

u8 rf_M1ValueInitA(void *h, u8 addr, u8 *pValue)
{
    if (!value_ok(h, addr))
        return 1;
    value_put(addr, le(pValue));
    return 0;
}

u8 rf_M1ValueReadA(void *h, u8 addr, u8 *pValue)
{
    uint32_t v;
    if (value_get(h, addr, &v))
        return 1;
    memcpy(pValue, m1[addr], 4);
    return 0;
}

static u8 value_add(void *h, u8 addr, uint32_t amount)
{
    uint32_t v;
    if (value_get(h, addr, &v))
        return 1;
    value_put(addr, v + amount);
    return 0;
}

u8 rf_M1ValueIncA(void *h, u8 addr, u8 *pValue) { return value_add(h, addr, le(pValue)); }
u8 rf_M1ValueDecA(void *h, u8 addr, u8 *pValue) { return value_add(h, addr, -le(pValue)); }

u8 rf_M1ValueBakA(void *h, u8 srcaddr, u8 dstaddr)
{
    uint32_t v;
    if (value_get(h, srcaddr, &v) || !value_ok(h, dstaddr))
        return 1;
    value_put(dstaddr, v);
    return 0;
}

static void ul_snr(u8 *snr)
{
    memcpy(snr, ul[0], 3);
    memcpy(snr + 3, ul[1], 4);
}

u8 rf_ULAnticollA(void *h, u8 *pSnr)
{
    if (!OK(h) || halted)
        return 1;
    ul_snr(pSnr);
    return 0;
}

u8 rf_ULSelectA(void *h, u8 *pSnr)
{
    u8 snr[7];
    ul_snr(snr);
    if (!OK(h) || halted || memcmp(pSnr, snr, 7))
        return 1;
    ul_sel = 1;
    return 0;
}

u8 rf_ULReadA(void *h, u8 addr, u8 *pBuff)
{
    if (!OK(h) || !ul_sel || addr > 15)
        return 1;
    for (int i = 0; i < 4; i++)
        memcpy(pBuff + 4 * i, ul[(addr + i) % 16], 4);
    return 0;
}

u8 rf_ULWriteA(void *h, u8 addr, u8 *pBuff)
{
    if (!OK(h) || !ul_sel || addr < 2 || addr > 15)
        return 1;
    memcpy(ul[addr], pBuff, 4);
    return 0;
}

u8 rf_WriteSnrA(void *h, u8 *pSnr, u8 *pMfc)
{
    if (!OK(h))
        return 1;
    memcpy(m1[0], pSnr, 4);
    m1[0][4] = bcc(pSnr, 4);
    memcpy(m1[0] + 5, pMfc, 11);
    return 0;
}
