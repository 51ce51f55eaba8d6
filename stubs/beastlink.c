/*
 * Stand-in for the beastlink-1.0 board driver library and the FPGA boards behind it, written from
 * the calls in src/SystemConnector.cs so that the library can run where neither can be had. It is
 * not the real driver: the boards are a small table below, each with registers and block memory in
 * this process. Real hardware replaces this file's build with the real library.
 *
 * Every call that returns int gives 0 on success and -1 on failure; the failure's text is kept for
 * BlGetLastErrorText. With a log level above 0 each call prints its name and result to stderr.
 */
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

#define BUFFER_SIZE 16384
#define REGISTERS 256
#define MEMORY_SIZE 65536
#define FLAG_CONST_ADDR 1

typedef struct {
  int vid;
  int pid;
  const char *serial_number;
  int firmware[3];
  unsigned int derivate_id;
  const char *derivate_info;
  char user_id[BUFFER_SIZE];
  int handle; /* 0 while the board is closed */
  int timeout;
  uint32_t registers[REGISTERS];
  unsigned char memory[MEMORY_SIZE];
} board;

static board boards[] = {
  {0x1234, 0x0001, "BL0001-A17", {2, 1, 0}, 0x10, "Stand-in board A, 256 registers, 64 KiB"},
  {0x1234, 0x0001, "BL0001-B42", {2, 1, 3}, 0x10, "Stand-in board B, 256 registers, 64 KiB"},
  {0x1234, 0x0002, "BL0002-C05", {1, 4, 2}, 0x20, "Stand-in board C, 256 registers, 64 KiB"},
};
#define BOARD_COUNT ((int)(sizeof boards / sizeof boards[0]))

static int initialized;
static int log_level;
static int next_handle = 1;
static char last_error[BUFFER_SIZE];
static board *enumerated[BOARD_COUNT];
static int enumerated_count;

static int finish(const char *call, int result) {
  if (log_level > 0) {
    fprintf(stderr, "beastlink: %s -> %d\n", call, result);
  }
  return result;
}

static int fail(const char *call, const char *format, ...) {
  va_list args;
  va_start(args, format);
  vsnprintf(last_error, sizeof last_error, format, args);
  va_end(args);
  return finish(call, -1);
}

#define OK() finish(__func__, 0)
#define FAIL(...) fail(__func__, __VA_ARGS__)
#define NOT_INITIALIZED() FAIL("%s: library not initialized, call BlInit first", __func__)
/* Declares b as the open board behind handle, or returns the failure. */
#define BOARD(handle)                                                                   \
  board *b = find(handle);                                                              \
  if (!b) {                                                                             \
    return initialized ? FAIL("%s: invalid or closed device handle %d", __func__, handle) \
                       : NOT_INITIALIZED();                                             \
  }

static board *find(int handle) {
  for (int i = 0; initialized && handle > 0 && i < BOARD_COUNT; i++) {
    if (boards[i].handle == handle) {
      return &boards[i];
    }
  }
  return NULL;
}

static void copy_text(char *buffer, const char *text) {
  snprintf(buffer, BUFFER_SIZE, "%s", text ? text : "");
}

static void reset(board *b) {
  memset(b->registers, 0, sizeof b->registers);
  memset(b->memory, 0, sizeof b->memory);
}

void BlGetLastErrorText(int id, char *name) {
  (void)id;
  copy_text(name, last_error);
  OK();
}

void BlGetVersion(int *major, int *minor, int *fix) {
  *major = 1;
  *minor = 0;
  *fix = 3;
  OK();
}

int BlInit(void) {
  initialized = 1;
  return OK();
}

int BlCleanup(void) {
  if (!initialized) {
    return NOT_INITIALIZED();
  }
  for (int i = 0; i < BOARD_COUNT; i++) {
    boards[i].handle = 0;
  }
  enumerated_count = 0;
  initialized = 0;
  return OK();
}

int BlSetLogLevel(int level) {
  log_level = level;
  return OK();
}

int BlEnumerate(int vid, int pid, int *count) {
  if (!initialized) {
    return NOT_INITIALIZED();
  }
  enumerated_count = 0;
  for (int i = 0; i < BOARD_COUNT; i++) {
    if (boards[i].vid == vid && boards[i].pid == pid) {
      enumerated[enumerated_count++] = &boards[i];
    }
  }
  *count = enumerated_count;
  return OK();
}

int BlOpen(int enumId, int *handle) {
  if (!initialized) {
    return NOT_INITIALIZED();
  }
  if (enumId < 0 || enumId >= enumerated_count) {
    return FAIL("BlOpen: enumeration id %d out of range (%d boards enumerated)", enumId,
                enumerated_count);
  }
  board *b = enumerated[enumId];
  if (b->handle) {
    return FAIL("BlOpen: board %s is already open", b->serial_number);
  }
  b->handle = next_handle++;
  b->timeout = 0;
  *handle = b->handle;
  return OK();
}

int BlClose(int handle) {
  BOARD(handle);
  b->handle = 0;
  return OK();
}

int BlReadRegister(int handle, unsigned int reg, unsigned int *result) {
  BOARD(handle);
  if (reg >= REGISTERS) {
    return FAIL("BlReadRegister: register %u past the last register %d", reg, REGISTERS - 1);
  }
  *result = b->registers[reg];
  return OK();
}

int BlWriteRegister(int handle, unsigned int reg, unsigned int value) {
  BOARD(handle);
  if (reg >= REGISTERS) {
    return FAIL("BlWriteRegister: register %u past the last register %d", reg, REGISTERS - 1);
  }
  b->registers[reg] = value;
  return OK();
}

/* Copies size bytes between buffer and the board's memory from addr on, or with FLAG_CONST_ADDR all
 * of them to or from addr itself; a range past the end of the memory fails. */
static int transfer(const char *call, board *b, unsigned int addr, unsigned char *buffer, int size,
                    int flags, int write) {
  int const_addr = flags & FLAG_CONST_ADDR;
  uint64_t end = (uint64_t)addr + (const_addr ? size > 0 : size);
  if (size < 0 || end > MEMORY_SIZE) {
    return fail(call, "%s: %d bytes at 0x%X pass the end of the %d byte memory", call, size, addr,
                MEMORY_SIZE);
  }
  for (int i = 0; i < size; i++) {
    unsigned char *cell = &b->memory[const_addr ? addr : addr + i];
    if (write) {
      *cell = buffer[i];
    } else {
      buffer[i] = *cell;
    }
  }
  return finish(call, 0);
}

int BlReadBlock(int handle, unsigned int addr, unsigned char *buffer, int size, int flags) {
  BOARD(handle);
  return transfer(__func__, b, addr, buffer, size, flags, 0);
}

int BlWriteBlock(int handle, unsigned int addr, unsigned char *buffer, int size, int flags) {
  BOARD(handle);
  return transfer(__func__, b, addr, buffer, size, flags, 1);
}

int BlResetFpga(int handle) {
  BOARD(handle);
  reset(b);
  return OK();
}

int BlProgramFpgaFromBin(int handle, const char *fileName) {
  BOARD(handle);
  FILE *file = fileName ? fopen(fileName, "rb") : NULL;
  if (!file) {
    return FAIL("BlProgramFpgaFromBin: cannot open FPGA image '%s'", fileName ? fileName : "");
  }
  long bytes = 0;
  while (fgetc(file) != EOF) {
    bytes++;
  }
  fclose(file);
  if (bytes == 0) {
    return FAIL("BlProgramFpgaFromBin: FPGA image '%s' is empty", fileName);
  }
  reset(b);
  return OK();
}

int BlProgramFpgaFromMemory(int handle, unsigned char *buffer, int size, int compressed) {
  (void)buffer;
  (void)compressed;
  BOARD(handle);
  if (size <= 0) {
    return FAIL("BlProgramFpgaFromMemory: FPGA image is empty");
  }
  reset(b);
  return OK();
}

int BlSetTimeout(int handle, int timeout) {
  BOARD(handle);
  b->timeout = timeout;
  return OK();
}

int BlSetUserId(int handle, const char *userId) {
  BOARD(handle);
  copy_text(b->user_id, userId);
  return OK();
}

int BlGetUserId(int handle, char *buffer) {
  BOARD(handle);
  copy_text(buffer, b->user_id);
  return OK();
}

int BlGetSerialNumber(int handle, char *buffer) {
  BOARD(handle);
  copy_text(buffer, b->serial_number);
  return OK();
}

int BlGetFirmwareVersion(int handle, int *major, int *minor, int *fix) {
  BOARD(handle);
  *major = b->firmware[0];
  *minor = b->firmware[1];
  *fix = b->firmware[2];
  return OK();
}

int BlGetDerivateInfo(int handle, char *buffer) {
  BOARD(handle);
  copy_text(buffer, b->derivate_info);
  return OK();
}

int BlGetDerivateId(int handle, unsigned int *id) {
  BOARD(handle);
  *id = b->derivate_id;
  return OK();
}
