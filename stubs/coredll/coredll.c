/* Stand-in for Windows CE's coredll.dll: only SipShowIM, which shows or hides
   the Pocket PC's soft input panel (the on-screen keyboard). A desktop has none,
   so it does nothing and reports success. Built into libcoredll.so beside PPCMCheck.exe. */
int SipShowIM(int dwFlag)
{
	return 1;
}
