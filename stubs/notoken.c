/* Stand-in for a PKCS#11 driver whose reader holds no token: it reports no slot. A library of its
 * own, as the PC/SC stand-in is loaded into the global scope, where these names would take the
 * place of SoftHSM2's own. */

static unsigned long not_supported(void)
{
    return 0x54; /* CKR_FUNCTION_NOT_SUPPORTED */
}

unsigned long C_Initialize(void *arguments)
{
    return 0;
}

unsigned long C_Finalize(void *reserved)
{
    return 0;
}

unsigned long C_GetSlotList(unsigned char tokenPresent, unsigned long *slots, unsigned long *count)
{
    *count = 0;
    return 0;
}

static struct { unsigned char major, minor; void *functions[68]; } function_list = { 2, 20 };

unsigned long C_GetFunctionList(void **list)
{
    for (int i = 0; i < 68; i++)
        function_list.functions[i] = (void *)not_supported;
    function_list.functions[0] = (void *)C_Initialize;
    function_list.functions[1] = (void *)C_Finalize;
    function_list.functions[3] = (void *)C_GetFunctionList;
    function_list.functions[4] = (void *)C_GetSlotList;
    *list = &function_list;
    return 0;
}
