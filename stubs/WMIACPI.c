/*
 * Stand-in for the BIOS's WMI-ACPI flash interface (WMIACPI.dll), built into libWMIACPI.so.
 * It keeps the argument block and the payload that the Set calls copy in and the Get calls copy
 * out, and answers function 102, sub-function 1 on an 8 MB flash part, erased when loaded and
 * seen at the top of 4 GB (0xFF800000 to 0xFFFFFFFF).
 */
#include <stdint.h>
#include <string.h>

#define FLASH_BASE  0xFF800000u
#define FLASH_SIZE  0x00800000u
#define BLOCK_SIZE  0x00010000u

struct fun66_arg {
    uint16_t MainFunc, SubFunc;
    uint16_t FSFN, FSTA;
    uint32_t FADR;
    uint16_t FSIZ;
} __attribute__((packed));

static uint8_t warg[256];
static uint8_t wpld[4096];
static uint8_t flash[FLASH_SIZE];
static int rom_open;

__attribute__((constructor)) static void erase_all(void)
{
    memset(flash, 0xFF, sizeof flash);
}

static uint32_t fit(uint32_t size, uint32_t room)
{
    return size < room ? size : room;
}

void WMIACPI_Set_WARG(const uint8_t *arg, uint32_t size) { memcpy(warg, arg, fit(size, sizeof warg)); }
void WMIACPI_Get_WARG(uint8_t *arg, uint32_t size) { memcpy(arg, warg, fit(size, sizeof warg)); }
void WMIACPI_Set_WPLD(const uint8_t *payload, uint32_t size) { memcpy(wpld, payload, fit(size, sizeof wpld)); }
void WMIACPI_Get_WPLD(uint8_t *payload, uint32_t size) { memcpy(payload, wpld, fit(size, sizeof wpld)); }

/* 1 when [address, address + length) lies inside the flash part. */
static int in_flash(uint32_t address, uint32_t length)
{
    return address >= FLASH_BASE && length <= FLASH_SIZE - (address - FLASH_BASE);
}

void WMIACPI_Call_Method(void)
{
    struct fun66_arg a;
    uint16_t status = 1;

    memcpy(&a, warg, sizeof a);
    if (a.MainFunc == 102 && a.SubFunc == 1) {
        switch (a.FSFN) {
        case 0:     /* ROM control: 1 opens the part for erase and write, 0 closes it */
            rom_open = a.FSTA == 1;
            status = 0;
            break;
        case 7:     /* ROM architecture: the number of 64 KB blocks */
            status = FLASH_SIZE / BLOCK_SIZE;
            break;
        case 2:     /* erase the 64 KB block numbered FSTA */
            if (rom_open && a.FSTA < FLASH_SIZE / BLOCK_SIZE) {
                memset(flash + (uint32_t)a.FSTA * BLOCK_SIZE, 0xFF, BLOCK_SIZE);
                status = 0;
            }
            break;
        case 3:     /* write FSIZ bytes of the payload to FADR */
            if (rom_open && a.FSIZ <= sizeof wpld && in_flash(a.FADR, a.FSIZ)) {
                memcpy(flash + (a.FADR - FLASH_BASE), wpld, a.FSIZ);
                status = 0;
            }
            break;
        }
    }
    a.FSTA = status;
    memcpy(warg, &a, sizeof a);
}

/* Physical memory as far as the flash part goes: a read outside it leaves the buffer alone. */
void WMIACPI_Read_Mem(uint32_t address, uint8_t *buffer, uint32_t length)
{
    if (in_flash(address, length))
        memcpy(buffer, flash + (address - FLASH_BASE), length);
}
