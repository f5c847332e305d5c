// Stand-in for the console's SN linkers, ps3ppuld and psp2ld (one program, two names): takes the
// linker's command line (usually one @response file), checks every input and joins them with this
// machine's ld into one relocatable ELF; -Map=file writes a map. The linkers' own switches
// (-oformat=, --notocrestore, -strip-unused, ...) are accepted and have no effect here.
static class Program
{
    static int Main(string[] args)
    {
        return Tool.Start(Linker.Link, args);
    }
}
