/* Stand-in for the oleaut32.dll function that the capture parts call through DllImport (Windows'
   OLE property frames are not here): OleCreatePropertyFrame shows no dialog and succeeds, as if
   the user had closed the property pages without a change. */
int OleCreatePropertyFrame(void *owner, unsigned x, unsigned y, const unsigned short *caption, unsigned objects,
                           void **unknowns, unsigned pages, void *page_clsids, unsigned locale, unsigned reserved, void *reserved2)
{
    return 0; /* S_OK */
}
