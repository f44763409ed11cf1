/* Stand-in for the native XdeQuadDisplay library, the quad-buffer stereo OpenGL window (a renderer, not
   the product): windows are registered and numbered and their settings accepted, nothing is shown. The
   render event function counts the frames it is asked to draw. */
static int windows, frames;

static void on_render_event(int event_id) { (void)event_id; frames++; }

int RegisterWindow(void) { return windows++; }
void SetShaderPath(int win, const char *path) { (void)win; (void)path; }
void SetWindowSize(int win, int w, int h) { (void)win; (void)w; (void)h; }
void SetRenderGamma(int win, float g) { (void)win; (void)g; }
void SetWindowPosition(int win, int l, int t) { (void)win; (void)l; (void)t; }
void SetWindowFocus(int win, int focus) { (void)win; (void)focus; }
void SetSyncOptions(int double_buffer, int nv_swap) { (void)double_buffer; (void)nv_swap; }
void InitSYNC(const char *server, const char *replica) { (void)server; (void)replica; }
void InitDebug(void) { }
void SetTextureFromUnity(int win, void *texture, int type) { (void)win; (void)texture; (void)type; }
void SetRenderTextureFromUnity(int win, void *texture, int type) { (void)win; (void)texture; (void)type; }
void *GetRenderEventFunc(void) { return (void *)on_render_event; }
int GetNbFrames(void) { return frames; }
void Terminate(void) { windows = 0; frames = 0; }
