using Xunit;

public class BootTests
{
    [Fact]
    public void BootStartsANewNoviceAndTheConsoleRunsCommands()
    {
        Assert.NotNull(Play.Player);
        Play.NewCharacter();
        string status = Play.Lines("ro_status");
        Assert.Contains("Classe Aprendiz | Base 1 (0/", status);
        Assert.Contains("Zeny 0", status);
        Assert.Contains("Uso: ro_setlevel", Play.Lines("ro_setlevel"));
        Assert.Contains("Ragnarok", Play.Lines("/inventory", "/screen", "/inventory"));
    }
}
