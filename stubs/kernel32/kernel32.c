/*
 * Stand-in for the Windows kernel32 and advapi32 functions that 004 calls through P/Invoke
 * (Win32API, Impersonation, QueryPerfCounter, DebugTraceListener, BeepSpeaker), written from
 * those callers for Linux and Mono, doing the real work: events, semaphores and completion ports
 * on pthreads (named objects shared inside the process), the performance counter on the monotonic
 * clock, and LogonUser against the local accounts (/etc/shadow), whose token is the uid that
 * Mono's WindowsIdentity impersonates. Mono reads the last error from errno after a call that
 * sets it, so every function leaves its Win32 error code there.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <pthread.h>
#include <pwd.h>
#include <shadow.h>
#include <crypt.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_PARAMETER 87
#define ERROR_ALREADY_EXISTS 183
#define ERROR_TOO_MANY_POSTS 298
#define ERROR_ABANDONED_WAIT_0 735
#define ERROR_LOGON_FAILURE 1326
#define WAIT_OBJECT_0 0
#define WAIT_TIMEOUT 258
#define WAIT_FAILED 0xFFFFFFFFu
#define INFINITE 0xFFFFFFFFu

typedef int BOOL;

/*
 * EVENT_OBJECT stays 0 and kind the first field: an event that a WaitHandle never disposed reaches
 * Mono's own handle code when it is finalized, which reads a first word of 0 as an unused handle of
 * its own and leaves it alone.
 */
enum kind { ANY_OBJECT = -1, EVENT_OBJECT, SEMAPHORE_OBJECT, PORT_OBJECT };

struct packet
{
	uint32_t bytes;
	uintptr_t key;
	void *overlapped;
	struct packet *next;
};

struct object
{
	enum kind kind;
	char *name;
	int handles;
	int waiters;
	int closed;
	int manual_reset;
	int signalled;
	int32_t count;
	int32_t maximum;
	struct packet *first;
	struct packet *last;
	pthread_cond_t changed;
	struct object *next;
};

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static struct object *objects;
static __thread int last_error;

static void set_error(int code)
{
	last_error = code;
	errno = code;
}

int GetLastError(void)
{
	return last_error;
}

static struct object *new_object(enum kind kind, const char *name)
{
	struct object *object = calloc(1, sizeof(struct object));
	pthread_condattr_t attributes;
	pthread_condattr_init(&attributes);
	pthread_condattr_setclock(&attributes, CLOCK_MONOTONIC);
	pthread_cond_init(&object->changed, &attributes);
	pthread_condattr_destroy(&attributes);
	object->kind = kind;
	object->handles = 1;
	object->name = name == NULL ? NULL : strdup(name);
	object->next = objects;
	objects = object;
	return object;
}

/* The open object of the kind behind a handle, or NULL for a handle this library did not give; the caller holds the lock. */
static struct object *find(void *handle, enum kind kind)
{
	struct object *object;
	for (object = objects; object != NULL; object = object->next)
	{
		if (object == handle && !object->closed && (object->kind == kind || kind == ANY_OBJECT))
		{
			return object;
		}
	}
	return NULL;
}

/* Finds an open named object of the kind and adds a handle to it; the caller holds the lock. */
static struct object *open_named(enum kind kind, const char *name)
{
	struct object *object;
	for (object = objects; name != NULL && object != NULL; object = object->next)
	{
		if (object->kind == kind && !object->closed && object->name != NULL && strcmp(object->name, name) == 0)
		{
			object->handles++;
			return object;
		}
	}
	return NULL;
}

/* Frees an object once its last handle is closed and no thread waits in it; the caller holds the lock. */
static void release_if_unused(struct object *object)
{
	struct object **link;
	if (object->handles > 0 || object->waiters > 0)
	{
		return;
	}
	for (link = &objects; *link != NULL; link = &(*link)->next)
	{
		if (*link == object)
		{
			*link = object->next;
			break;
		}
	}
	while (object->first != NULL)
	{
		struct packet *packet = object->first;
		object->first = packet->next;
		free(packet);
	}
	pthread_cond_destroy(&object->changed);
	free(object->name);
	free(object);
}

void *CreateEventA(void *attributes, BOOL manual_reset, BOOL initial_state, const char *name)
{
	struct object *object;
	pthread_mutex_lock(&lock);
	object = open_named(EVENT_OBJECT, name);
	if (object != NULL)
	{
		pthread_mutex_unlock(&lock);
		set_error(ERROR_ALREADY_EXISTS);
		return object;
	}
	object = new_object(EVENT_OBJECT, name);
	object->manual_reset = manual_reset;
	object->signalled = initial_state;
	pthread_mutex_unlock(&lock);
	set_error(0);
	return object;
}

static BOOL set_signalled(void *handle, int signalled)
{
	struct object *object;
	pthread_mutex_lock(&lock);
	object = find(handle, EVENT_OBJECT);
	if (object == NULL)
	{
		pthread_mutex_unlock(&lock);
		set_error(ERROR_INVALID_HANDLE);
		return 0;
	}
	object->signalled = signalled;
	pthread_cond_broadcast(&object->changed);
	pthread_mutex_unlock(&lock);
	set_error(0);
	return 1;
}

BOOL SetEvent(void *handle)
{
	return set_signalled(handle, 1);
}

BOOL ResetEvent(void *handle)
{
	return set_signalled(handle, 0);
}

void *CreateSemaphoreA(void *attributes, int32_t initial_count, int32_t maximum_count, const char *name)
{
	struct object *object;
	if (maximum_count <= 0 || initial_count < 0 || initial_count > maximum_count)
	{
		set_error(ERROR_INVALID_PARAMETER);
		return NULL;
	}
	pthread_mutex_lock(&lock);
	object = open_named(SEMAPHORE_OBJECT, name);
	if (object != NULL)
	{
		pthread_mutex_unlock(&lock);
		set_error(ERROR_ALREADY_EXISTS);
		return object;
	}
	object = new_object(SEMAPHORE_OBJECT, name);
	object->count = initial_count;
	object->maximum = maximum_count;
	pthread_mutex_unlock(&lock);
	set_error(0);
	return object;
}

BOOL ReleaseSemaphore(void *handle, int32_t release_count, int32_t *previous_count)
{
	struct object *object;
	pthread_mutex_lock(&lock);
	object = find(handle, SEMAPHORE_OBJECT);
	if (object == NULL)
	{
		pthread_mutex_unlock(&lock);
		set_error(ERROR_INVALID_HANDLE);
		return 0;
	}
	if (release_count <= 0 || release_count > object->maximum - object->count)
	{
		pthread_mutex_unlock(&lock);
		set_error(ERROR_TOO_MANY_POSTS);
		return 0;
	}
	if (previous_count != NULL)
	{
		*previous_count = object->count;
	}
	object->count += release_count;
	pthread_cond_broadcast(&object->changed);
	pthread_mutex_unlock(&lock);
	set_error(0);
	return 1;
}

/* The absolute monotonic time after the given milliseconds. */
static struct timespec deadline_after(uint32_t milliseconds)
{
	struct timespec deadline;
	clock_gettime(CLOCK_MONOTONIC, &deadline);
	deadline.tv_sec += milliseconds / 1000;
	deadline.tv_nsec += (long) (milliseconds % 1000) * 1000000L;
	if (deadline.tv_nsec >= 1000000000L)
	{
		deadline.tv_sec++;
		deadline.tv_nsec -= 1000000000L;
	}
	return deadline;
}

/* True when the object can be taken now; the caller holds the lock. */
static int ready(struct object *object)
{
	if (object->kind == EVENT_OBJECT)
	{
		return object->signalled;
	}
	if (object->kind == SEMAPHORE_OBJECT)
	{
		return object->count > 0;
	}
	return object->first != NULL;
}

/* Waits until the object is ready, closed or the time is up; the caller holds the lock. */
static uint32_t wait_ready(struct object *object, uint32_t milliseconds)
{
	struct timespec deadline = deadline_after(milliseconds);
	int result = 0;
	object->waiters++;
	while (!ready(object) && !object->closed && result != ETIMEDOUT)
	{
		if (milliseconds == INFINITE)
		{
			pthread_cond_wait(&object->changed, &lock);
		}
		else
		{
			result = pthread_cond_timedwait(&object->changed, &lock, &deadline);
		}
	}
	object->waiters--;
	/* As on Windows, a thread that was already waiting on a port gets the packets posted before
	   the port was closed. */
	if (ready(object) && (!object->closed || object->kind == PORT_OBJECT))
	{
		return WAIT_OBJECT_0;
	}
	return object->closed ? WAIT_FAILED : WAIT_TIMEOUT;
}

uint32_t WaitForSingleObject(void *handle, uint32_t milliseconds)
{
	struct object *object;
	uint32_t result;
	pthread_mutex_lock(&lock);
	object = find(handle, ANY_OBJECT);
	if (object == NULL || object->kind == PORT_OBJECT)
	{
		pthread_mutex_unlock(&lock);
		set_error(ERROR_INVALID_HANDLE);
		return WAIT_FAILED;
	}
	result = wait_ready(object, milliseconds);
	if (result == WAIT_OBJECT_0)
	{
		if (object->kind == SEMAPHORE_OBJECT)
		{
			object->count--;
		}
		else if (!object->manual_reset)
		{
			object->signalled = 0;
		}
	}
	release_if_unused(object);
	pthread_mutex_unlock(&lock);
	set_error(result == WAIT_FAILED ? ERROR_INVALID_HANDLE : 0);
	return result;
}

BOOL CloseHandle(void *handle)
{
	struct object *object;
	pthread_mutex_lock(&lock);
	object = find(handle, ANY_OBJECT);
	if (object == NULL)
	{
		pthread_mutex_unlock(&lock);
		set_error(ERROR_INVALID_HANDLE);
		return 0;
	}
	if (--object->handles == 0)
	{
		object->closed = 1;
		pthread_cond_broadcast(&object->changed);
	}
	release_if_unused(object);
	pthread_mutex_unlock(&lock);
	set_error(0);
	return 1;
}

/* Only the form that makes a new port, bound to no file, is supported. */
void *CreateIoCompletionPort(void *file, void *existing_port, uintptr_t key, uint32_t concurrent_threads)
{
	struct object *object;
	if (file != (void *) -1 || existing_port != NULL)
	{
		set_error(ERROR_INVALID_PARAMETER);
		return NULL;
	}
	pthread_mutex_lock(&lock);
	object = new_object(PORT_OBJECT, NULL);
	pthread_mutex_unlock(&lock);
	set_error(0);
	return object;
}

BOOL PostQueuedCompletionStatus(void *port, uint32_t bytes, uintptr_t key, void *overlapped)
{
	struct object *object;
	struct packet *packet;
	pthread_mutex_lock(&lock);
	object = find(port, PORT_OBJECT);
	if (object == NULL)
	{
		pthread_mutex_unlock(&lock);
		set_error(ERROR_INVALID_HANDLE);
		return 0;
	}
	packet = calloc(1, sizeof(struct packet));
	packet->bytes = bytes;
	packet->key = key;
	packet->overlapped = overlapped;
	if (object->last == NULL)
	{
		object->first = packet;
	}
	else
	{
		object->last->next = packet;
	}
	object->last = packet;
	pthread_cond_signal(&object->changed);
	pthread_mutex_unlock(&lock);
	set_error(0);
	return 1;
}

BOOL GetQueuedCompletionStatus(void *port, uint32_t *bytes, uintptr_t *key, void **overlapped, uint32_t milliseconds)
{
	struct object *object;
	struct packet *packet = NULL;
	uint32_t result;
	*key = 0;
	*overlapped = NULL;
	pthread_mutex_lock(&lock);
	object = find(port, PORT_OBJECT);
	if (object == NULL)
	{
		pthread_mutex_unlock(&lock);
		set_error(ERROR_INVALID_HANDLE);
		return 0;
	}
	result = wait_ready(object, milliseconds);
	if (result == WAIT_OBJECT_0)
	{
		packet = object->first;
		object->first = packet->next;
		if (object->first == NULL)
		{
			object->last = NULL;
		}
	}
	release_if_unused(object);
	pthread_mutex_unlock(&lock);
	if (packet == NULL)
	{
		set_error(result == WAIT_TIMEOUT ? WAIT_TIMEOUT : ERROR_ABANDONED_WAIT_0);
		return 0;
	}
	*bytes = packet->bytes;
	*key = packet->key;
	*overlapped = packet->overlapped;
	free(packet);
	set_error(0);
	return 1;
}

BOOL QueryPerformanceFrequency(int64_t *frequency)
{
	*frequency = 1000000000LL;
	set_error(0);
	return 1;
}

BOOL QueryPerformanceCounter(int64_t *counter)
{
	struct timespec now;
	clock_gettime(CLOCK_MONOTONIC, &now);
	*counter = (int64_t) now.tv_sec * 1000000000LL + now.tv_nsec;
	set_error(0);
	return 1;
}

void OutputDebugStringA(const char *text)
{
	fputs(text, stderr);
}

/* No speaker here: the beep lasts its duration in silence. */
BOOL Beep(uint32_t frequency, uint32_t duration)
{
	struct timespec pause;
	if (frequency < 37 || frequency > 32767)
	{
		set_error(ERROR_INVALID_PARAMETER);
		return 0;
	}
	pause.tv_sec = duration / 1000;
	pause.tv_nsec = (long) (duration % 1000) * 1000000L;
	nanosleep(&pause, NULL);
	set_error(0);
	return 1;
}

/*
 * advapi32: the domain names the machine, so it is not checked; the user is a local account
 * whose password is checked against its shadow entry. The token is the account's uid.
 */
BOOL LogonUserA(const char *user, const char *domain, const char *password, int logon_type, int logon_provider, void **token)
{
	struct passwd *account;
	struct spwd *shadow;
	const char *hashed = NULL;
	uintptr_t uid = 0;
	pthread_mutex_lock(&lock);
	account = getpwnam(user);
	shadow = getspnam(user);
	if (account != NULL && shadow != NULL && password != NULL)
	{
		hashed = crypt(password, shadow->sp_pwdp);
		if (hashed != NULL && strcmp(hashed, shadow->sp_pwdp) != 0)
		{
			hashed = NULL;
		}
		uid = account->pw_uid;
	}
	pthread_mutex_unlock(&lock);
	if (hashed == NULL)
	{
		set_error(ERROR_LOGON_FAILURE);
		return 0;
	}
	*token = (void *) uid;
	set_error(0);
	return 1;
}

BOOL DuplicateToken(void *token, int impersonation_level, void **new_token)
{
	*new_token = token;
	set_error(0);
	return 1;
}
