/* Stand-in for the native xde_server library, the embedded physics server (not the product). It keeps
   a ZMQ context token and a server-thread handle, but the server it would run is not here: every start
   reports that the server did not start, with an error message saying so. The application then uses a
   physics server on the network (the stand-in stubs/xsm-server). */
#include <stdlib.h>
#include <string.h>

typedef struct { int token; } context_t;
typedef struct { int port; char message[256]; } server_t;

void *xde_create_zmq_context_t(void) { return calloc(1, sizeof(context_t)); }
void *xde_get_zmq_context_ptr(void *ctx) { return ctx; }
void xde_delete_zmq_context_t(void *ctx) { free(ctx); }

void *xde_start_server_thread(int port, const char *plugin_path, const char *totp, const char *log_file)
{
  server_t *s = calloc(1, sizeof(server_t));
  (void)plugin_path; (void)totp; (void)log_file;
  s->port = port;
  strcpy(s->message, "the embedded physics server is not available in this build; start a physics server and connect to it");
  return s;
}
int xde_is_server_started(void *thread_handle) { (void)thread_handle; return 0; }
const char *xde_server_error_message(void *thread_handle) { return thread_handle ? ((server_t *)thread_handle)->message : ""; }
int xde_server_error_message_length(void *thread_handle) { return (int)strlen(xde_server_error_message(thread_handle)); }
void xde_stop_server_thread(void *thread_handle) { free(thread_handle); }
