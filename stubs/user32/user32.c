/* Stand-in for user32.dll's LoadCursorFromFileW, which Linux lacks: it loads no cursor and
   returns a null handle, so WinForms under Mono shows its default cursor. */
void *LoadCursorFromFileW(const void *fileName)
{
    (void)fileName;
    return 0;
}
