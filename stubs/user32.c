/*
 * user32.dll の代替（stand-in）: Program が呼ぶウィンドウ操作3関数。
 * Mono の Windows Forms は別のプロセスのウィンドウを操作できないため、何もせず成功を返す。
 */
int SetForegroundWindow(void *hWnd) { (void)hWnd; return 1; }
int ShowWindowAsync(void *hWnd, int nCmdShow) { (void)hWnd; (void)nCmdShow; return 1; }
int IsIconic(void *hWnd) { (void)hWnd; return 0; }
