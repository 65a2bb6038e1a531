/*
 * Stand-in for the native licence library behind 007's UnsafeNativeMethods (the real one is not
 * in the project). It always refuses: no licence is available (read-only mode), the trial panel
 * is shown with no days left, and activation is not offered. No key, setting or date changes it.
 * Built and installed as libLicenseManager.so by stubs/setup.sh.
 */

/* Checks the licence; nothing to check here. */
void LMVerify(void)
{
}

/* 0: not available, the receipt manager runs in read-only mode. */
int LMIsAvailableNotReadOnlyMode(void)
{
    return 0;
}

/* 1: the trial panel is shown (with the days below). */
int LMIsShowTrialInfoOnReceiptManager(void)
{
    return 1;
}

/* 0: no licence key can be entered. */
int LMCanActivate(void)
{
    return 0;
}

/* No trial days remain. */
int LMTraialDateRemains(void)
{
    return 0;
}
