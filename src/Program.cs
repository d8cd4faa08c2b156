/*
 * Entry point: runs one SpaceInvaider and disposes it once Run returns, even if Run throws.
 */
namespace SpaceInv
{
    static class Program
    {
        static void Main(string[] args)
        {
            using (SpaceInvaider si = new SpaceInvaider())
                si.Run();
        }
    }
}
