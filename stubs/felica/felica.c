/*
 * Stand-in for Sony's FeliCa library felica.dll, a PaSoRi reader and one card,
 * so that FelicaLauncher runs without the device. It is not Sony's library:
 * it exports only the functions that the class Felica calls, built into
 * libfelica.so, which Mono loads for DllImport("felica.dll").
 *
 * The card: the file named by the environment variable FELICA_CARD, else
 * felica-card.txt in the current directory, holding the card's IDm as 16 hex
 * digits. No file or an empty one: no card. It is read at each polling.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef int BOOL;
#define TRUE 1
#define FALSE 0

/* reader/writer error codes, as in FelicaRWErrors */
#define RW_ERROR_NOT_OCCURRED 100
#define RW_LIBRARY_NOT_INITIALIZED 105
#define RW_LIBRARY_ALREADY_INITIALIZED 106
#define RW_COMMUNICATIONS_PORT_NOT_OPENED 120
#define RW_COMMUNICATIONS_PORT_ALREADY_OPENED 121
#define RW_CARD_NOT_FOUND 157

typedef struct {
    unsigned char* system_code;
    unsigned char time_slot;
} structure_polling;

typedef struct {
    unsigned char* card_idm;
    unsigned char* card_pmm;
} structure_card_information;

static int initialized = 0;
static int opened = 0;
static int last_rw_error = RW_ERROR_NOT_OCCURRED;

static BOOL done(int rw_error)
{
    last_rw_error = rw_error;
    return rw_error == RW_ERROR_NOT_OCCURRED;
}

/* the library's state needed by a call: 0 none, 1 initialised, 2 reader open */
static int check(int needed)
{
    if (needed >= 1 && !initialized) return RW_LIBRARY_NOT_INITIALIZED;
    if (needed >= 2 && !opened) return RW_COMMUNICATIONS_PORT_NOT_OPENED;
    return RW_ERROR_NOT_OCCURRED;
}

static BOOL text(int needed, char* buffer, int size, const char* value)
{
    int error = check(needed);
    if (error == RW_ERROR_NOT_OCCURRED) snprintf(buffer, size, "%s", value);
    return done(error);
}

BOOL initialize_library(void)
{
    if (initialized) return done(RW_LIBRARY_ALREADY_INITIALIZED);
    initialized = 1;
    return done(RW_ERROR_NOT_OCCURRED);
}

BOOL dispose_library(void)
{
    int error = check(1);
    if (error == RW_ERROR_NOT_OCCURRED) initialized = opened = 0;
    return done(error);
}

BOOL open_reader_writer_auto(void)
{
    int error = check(1);
    if (error == RW_ERROR_NOT_OCCURRED && opened) error = RW_COMMUNICATIONS_PORT_ALREADY_OPENED;
    if (error == RW_ERROR_NOT_OCCURRED) opened = 1;
    return done(error);
}

BOOL close_reader_writer(void)
{
    if (!opened) return done(RW_COMMUNICATIONS_PORT_NOT_OPENED);
    opened = 0;
    return done(RW_ERROR_NOT_OCCURRED);
}

/* the stand-in keeps only reader/writer errors: felica_error is always 0 */
BOOL get_last_error_types(int* felica_error, int* rw_error)
{
    *felica_error = 0;
    *rw_error = last_rw_error;
    return TRUE;
}

BOOL get_library_version(char* version, int size)
{
    return text(1, version, size, "felica.dll stand-in (stubs/felica) 1.0");
}

BOOL get_copyright_info(char* copyright, int size)
{
    return text(1, copyright, size, "stand-in for felica.dll, not Sony's library");
}

BOOL get_firmware_version(char* version, int size)
{
    return text(2, version, size, "stand-in reader firmware 1.0");
}

/* one card at most: its IDm from the card file, a fixed PMm */
BOOL polling_and_get_card_information(structure_polling* polling, unsigned char* number_of_cards, structure_card_information* card_information)
{
    static const unsigned char pmm[8] = { 0x01, 0x20, 0x22, 0x04, 0x27, 0x67, 0x4e, 0xff };
    const char* path = getenv("FELICA_CARD");
    char idm[17] = "";
    unsigned int value;
    FILE* file;
    int i, error = check(2);

    (void)polling;
    *number_of_cards = 0;
    if (error != RW_ERROR_NOT_OCCURRED) return done(error);
    file = fopen(path != NULL ? path : "felica-card.txt", "r");
    if (file == NULL) return done(RW_CARD_NOT_FOUND);
    if (fscanf(file, "%16s", idm) != 1 || strlen(idm) != 16 || strspn(idm, "0123456789abcdefABCDEF") != 16) idm[0] = '\0';
    fclose(file);
    if (idm[0] == '\0') return done(RW_CARD_NOT_FOUND);
    for (i = 0; i < 8; i++) {
        sscanf(idm + 2 * i, "%2x", &value);
        card_information->card_idm[i] = (unsigned char)value;
        card_information->card_pmm[i] = pmm[i];
    }
    *number_of_cards = 1;
    return done(RW_ERROR_NOT_OCCURRED);
}
