/* Stand-in for Windows' user32.dll, for running the program under Mono on Linux.
 * Only GetKeyState, which the program calls to read the Caps Lock state, is here:
 * it reports every key as up and not toggled, so Caps Lock counts as off. */
short GetKeyState(int keyCode)
{
    (void)keyCode;
    return 0;
}
