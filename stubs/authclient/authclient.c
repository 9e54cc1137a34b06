// Stands in for the native sign-in library (AuthClient) behind 001's AuthClientPlugin.
// Every login makes or reuses an anonymous account kept for the life of the process; answers are
// queued and delivered on the next authclient_Update through the engine's UnitySendMessage.
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

typedef void (*send_message_fn)(const char *object, const char *method, const char *message);

#define MAX_PENDING 16

static send_message_fn send_message;
static char object_name[256];
static char token[33], user_id[24];
static int has_account, had_account;
static struct { char method[32]; char message[256]; } pending[MAX_PENDING];
static int pending_count;

void UnityPluginSetSendMessage(send_message_fn fn) { send_message = fn; }

static void queue(const char *method, const char *message)
{
    if (pending_count == MAX_PENDING)
        return;
    snprintf(pending[pending_count].method, sizeof pending[0].method, "%s", method);
    snprintf(pending[pending_count].message, sizeof pending[0].message, "%s", message);
    pending_count++;
}

static void random_hex(char *out, int len)
{
    static int seeded;
    if (!seeded) {
        srand((unsigned)time(NULL) ^ ((unsigned)getpid() << 16));
        seeded = 1;
    }
    for (int i = 0; i < len; i++)
        out[i] = "0123456789abcdef"[rand() % 16];
    out[len] = 0;
}

// OnLogin: token,userGameId,username,loginType,isBindable,userChanged,isNewAccount
static int login(void)
{
    int is_new = !has_account;
    char message[256];
    if (is_new) {
        random_hex(token, 32);
        memcpy(user_id, "anon-", 5);
        random_hex(user_id + 5, 16);
        has_account = 1;
    }
    snprintf(message, sizeof message, "%s,%s,Guest-%.6s,anonymous,true,%s,%s", token, user_id, user_id + 5,
             is_new && had_account ? "true" : "false", is_new ? "true" : "false");
    had_account = 1;
    queue("OnLogin", message);
    queue("OnOverlayFinished", "");
    return 1;
}

void authclient_Init(const char *accountData, const char *url, const char *authUrl, const char *gameId,
                     const char *gameObjectName)
{
    snprintf(object_name, sizeof object_name, "%s", gameObjectName ? gameObjectName : "");
}

int authclient_Login(void) { return login(); }
int authclient_SilentLogin(void) { return login(); }
int authclient_Show(void) { return login(); }
int authclient_Bind(void) { return 0; }
int authclient_GetSupport(void) { return 0; }

int authclient_Logout(void)
{
    has_account = 0;
    return 1;
}

void authclient_ClearSaveData(void) { has_account = 0; }

void authclient_Update(void)
{
    // Copied first so a handler that logs in again queues into a fresh list.
    int count = pending_count;
    static struct { char method[32]; char message[256]; } sending[MAX_PENDING];
    memcpy(sending, pending, sizeof pending[0] * count);
    pending_count = 0;
    for (int i = 0; i < count; i++)
        if (send_message)
            send_message(object_name, sending[i].method, sending[i].message);
}

void authclient_SetUserGameDatas(const char *userGameDataJson) {}
void authclient_ClearCSRFiles(void) {}
void authclient_AddCSRFile(const char *path, const char *contents) {}
void authclient_SetSubPlatform(const char *subPlatform) {}
