/* A stand-in for the frame grabber's native driver layer, which needs the device: not the driver,
   a plain replacement working on its own small state so that the library's calls run.
   Grabber_Create and Grabber_Raise are for tests and examples alone: they play the device. */
#include <pthread.h>
#include <stdlib.h>
#include <string.h>

typedef void (*callback)(void *context, void *info);
typedef struct handler { int signal; callback function; void *context; struct handler *next; } handler;
typedef struct object { char kind[16]; int global; handler *handlers; struct object *next; } object;

static object *live, *config, *boards;
static int open_;
static pthread_mutex_t destructor_lock = PTHREAD_MUTEX_INITIALIZER;

const char *global_Initialize(void)
{
    if (open_) return "Initialize: the driver is already open";
    open_ = 1;
    return NULL;
}

const char *global_Terminate(void)
{
    if (!open_) return "Terminate: the driver is not open";
    open_ = 0;
    return NULL;
}

void *Grabber_Create(const char *kind)
{
    object *o = calloc(1, sizeof *o);
    strncpy(o->kind, kind, sizeof o->kind - 1);
    o->next = live;
    return live = o;
}

void *Configuration_Config(void)
{
    if (!config) (config = Grabber_Create("Configuration"))->global = 1;
    return config;
}

void *BoardList_Boards(void)
{
    if (!boards) (boards = Grabber_Create("BoardList"))->global = 1;
    return boards;
}

/* The link to the live object h of that kind (any kind for NULL), or to the list's end */
static object **find(void *h, const char *kind)
{
    object **p = &live;
    while (*p && (*p != h || (kind && strcmp((*p)->kind, kind)))) p = &(*p)->next;
    return p;
}

static const char *destroy(void *h, const char *kind)
{
    object **p = find(h, kind), *o = *p;
    if (!o) return "Dtor: the handle is not a live object of that kind";
    if (o->global) return "Dtor: a global object of the driver is never destroyed";
    *p = o->next;
    for (handler *n; o->handlers; o->handlers = n) { n = o->handlers->next; free(o->handlers); }
    free(o);
    return NULL;
}

const char *Configuration_Dtor(void *h) { return destroy(h, "Configuration"); }
const char *BoardList_Dtor(void *h) { return destroy(h, "BoardList"); }
const char *Surface_Dtor(void *h) { return destroy(h, "Surface"); }
const char *Board_Dtor(void *h) { return destroy(h, "Board"); }
const char *Channel_Dtor(void *h) { return destroy(h, "Channel"); }
const char *SignalInfo_Dtor(void *h) { return destroy(h, "SignalInfo"); }

void MultiCam_LockDestructorCriticalSection(void) { pthread_mutex_lock(&destructor_lock); }
void MultiCam_UnlockDestructorCriticalSection(void) { pthread_mutex_unlock(&destructor_lock); }
void *MultiCam_Malloc(unsigned size) { return malloc(size); }
void MultiCam_Free(void *block) { free(block); }

/* Registers function and context for the signal on h, replacing any; a NULL function unregisters */
static const char *set_handler(void *h, const char *kind, callback function, void *context, int signal)
{
    object *o = *find(h, kind);
    if (!o) return "RegisterCallback: the handle is not a live object of that kind";
    handler **p = &o->handlers;
    while (*p && (*p)->signal != signal) p = &(*p)->next;
    if (!function) {
        handler *gone = *p;
        if (gone) { *p = gone->next; free(gone); }
        return NULL;
    }
    if (!*p) *p = calloc(1, sizeof **p);
    (*p)->signal = signal;
    (*p)->function = function;
    (*p)->context = context;
    return NULL;
}

const char *Channel_RegisterCallback(void *h, callback f, void *context, int signal) { return set_handler(h, "Channel", f, context, signal); }
const char *Channel_UnregisterCallback(void *h, int signal) { return set_handler(h, "Channel", NULL, NULL, signal); }
const char *Board_RegisterCallback(void *h, callback f, void *context, int signal) { return set_handler(h, "Board", f, context, signal); }
const char *Board_UnregisterCallback(void *h, int signal) { return set_handler(h, "Board", NULL, NULL, signal); }

/* The device raises signal on h: the function registered there gets a signal info for the call */
void Grabber_Raise(void *h, int signal)
{
    object *o = *find(h, NULL);
    for (handler *r = o ? o->handlers : NULL; r; r = r->next)
        if (r->signal == signal) {
            void *info = Grabber_Create("SignalInfo");
            r->function(r->context, info);
            destroy(info, "SignalInfo");
            return;
        }
}
