// Stand-in for the dental host program OpenDental.exe (not rebuilt here). Its start does the
// host's part for a plug-in and no more; for now it only carries the file version that 001 reads.
namespace OpenDental
{
    static class Host
    {
        static void Main(string[] args)
        {
        }
    }
}
