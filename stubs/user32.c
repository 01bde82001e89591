/* Stand-in del escritorio de Windows (user32/kernel32) fuera de Windows.
   El escritorio es el fichero de texto $DESKTOP, leído una vez por ejecución:
     FOREGROUND LOCK
     HWND PID TID CLASS VISIBLE ICONIC OWNER EXSTYLE   (una ventana por línea, orden Z, arriba primero)
   Con LOCK 1, SetForegroundWindow solo funciona con la entrada enganchada (AttachThreadInput). */
#define _GNU_SOURCE
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef struct { long h; unsigned pid, tid; char cls[64]; int vis, icon; long owner; int ex; } Win;
static Win w[256];
static int n = -1, lock, attached;
static long fg;

static void load(void) {
    if (n >= 0) return;
    n = 0;
    const char *p = getenv("DESKTOP");
    FILE *f = p ? fopen(p, "r") : NULL;
    if (!f) return;
    if (fscanf(f, "%ld %d", &fg, &lock) == 2)
        while (n < 256 && fscanf(f, "%ld %u %u %63s %d %d %ld %d", &w[n].h, &w[n].pid, &w[n].tid, w[n].cls,
                                 &w[n].vis, &w[n].icon, &w[n].owner, &w[n].ex) == 8) n++;
    fclose(f);
}

static void save(void) {
    const char *p = getenv("DESKTOP");
    FILE *f = p ? fopen(p, "w") : NULL;
    if (!f) return;
    fprintf(f, "%ld %d\n", fg, lock);
    for (int i = 0; i < n; i++)
        fprintf(f, "%ld %u %u %s %d %d %ld %d\n", w[i].h, w[i].pid, w[i].tid, w[i].cls, w[i].vis, w[i].icon, w[i].owner, w[i].ex);
    fclose(f);
}

static Win *find(long h) {
    load();
    for (int i = 0; i < n; i++) if (w[i].h == h) return &w[i];
    return NULL;
}

int EnumWindows(int (*cb)(long, long), long l) {
    load();
    for (int i = 0; i < n; i++) if (!cb(w[i].h, l)) break;
    return 1;
}
int IsWindowVisible(long h) { Win *x = find(h); return x && x->vis; }
int IsIconic(long h) { Win *x = find(h); return x && x->icon; }
int GetClassName(long h, unsigned short *s, int max) {
    Win *x = find(h);
    int i = 0;
    if (max <= 0) return 0;
    if (x) for (; x->cls[i] && i < max - 1; i++) s[i] = (unsigned char)x->cls[i];
    s[i] = 0;
    return i;
}
unsigned GetWindowThreadProcessId(long h, unsigned *pid) {
    Win *x = find(h);
    if (pid) *pid = x ? x->pid : 0;
    return x ? x->tid : 0;
}
long GetWindow(long h, unsigned cmd) { Win *x = find(h); return x && cmd == 4 ? x->owner : 0; }
int GetWindowLong(long h, int index) { Win *x = find(h); return x && index == -20 ? x->ex : 0; }
int ShowWindow(long h, int cmd) {
    Win *x = find(h);
    if (!x) return 0;
    int was = x->vis;
    if (cmd == 9) { x->icon = 0; x->vis = 1; save(); }
    return was;
}
int SetForegroundWindow(long h) {
    if (!find(h) || (lock && !attached)) return 0;
    fg = h; save();
    return 1;
}
long GetForegroundWindow(void) { load(); return fg; }
int BringWindowToTop(long h) {
    Win *x = find(h);
    if (!x) return 0;
    Win t = *x;
    memmove(&w[1], &w[0], (x - w) * sizeof(Win));
    w[0] = t; save();
    return 1;
}
int AttachThreadInput(unsigned id, unsigned to, int attach) { attached = attach; return 1; }
unsigned GetCurrentThreadId(void) { return gettid(); }
