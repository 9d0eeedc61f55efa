/* Stand-in for Windows' user32.dll, not the real library: built into libuser32.so, where Mono's
   DllImport("user32.dll") finds it. No window is in front, so WinForms opens its dialogs
   without an owner. */
void *GetForegroundWindow(void)
{
    return 0;
}
