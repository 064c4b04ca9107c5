/*
 * Stand-in for the host that the wrapper's DllImport lines name: the Windows, MFC and C runtime
 * functions that a native Windows process gives a mixed-mode DLL. They can't be had here, so this
 * plain replacement holds only the functions that the wrapper calls, with just enough behaviour for
 * its start-up, unload and debug output to run. Built into libwinhost.so by src/MidiSheetWrapper.csproj.
 */
#include <stdio.h>

/* The part of an application object that this stand-in reads; Module1 declares the same layout. */
struct CWinApp {
    int (*InitInstance)(struct CWinApp *app); /* the object's virtual InitInstance, set by the derived class */
    int initInstanceCalls;                    /* how often the base InitInstance ran */
};

static struct CWinApp *currentApp;            /* the one application object of the module */
static char moduleInstance;                   /* its address stands for the module's instance handle */

void OutputDebugStringA(const char *text) { fputs(text, stderr); }

struct CWinApp *ConstructWinApp(struct CWinApp *app, const char *appName)
{
    (void)appName;
    app->InitInstance = NULL;
    app->initInstanceCalls = 0;
    currentApp = app;
    return app;
}

int InitWinApp(struct CWinApp *app)
{
    app->initInstanceCalls++;
    return 1;
}

void DestroyWinApp(struct CWinApp *app)
{
    if (currentApp == app)
        currentApp = NULL;
}

int AfxIsModuleDll(void) { return 1; }

void *AfxGetInstanceHandleHelper(void) { return &moduleInstance; }

/* MFC's DLL entry point: on attach (1) it starts the application object through its virtual table. */
int InternalDllMain(void *instance, unsigned reason, void *reserved)
{
    (void)reserved;
    if (instance != &moduleInstance)
        return 0;
    if (reason == 1)
        return currentApp != NULL && currentApp->InitInstance != NULL && currentApp->InitInstance(currentApp);
    return 1;
}

int RawDllMain(void *instance, unsigned reason, void *reserved)
{
    (void)instance, (void)reason, (void)reserved;
    return 1;
}

void _cexit(void) { fflush(NULL); }

void *_encode_pointer(void *pointer) { return pointer; }

void *_decode_pointer(void *pointer) { return pointer; }

void *_encoded_null(void) { return _encode_pointer(NULL); }
