using System;
using Xunit;

public unsafe class StartupTests
{
    [Fact]
    public void ModuleStartsOnFirstUseAndUnloadsOnce()
    {
        Module1.annDist(0, null, null);
        Assert.Equal(1, Module1.br);
        Assert.Equal(1, Module1.cf);
        Assert.True(Module1.lk());
        Assert.Equal(1, Module1.__onexitend_app_domain - Module1.__onexitbegin_app_domain);

        Module1.ky(null, EventArgs.Empty);
        Assert.Equal(1, Module1.bh);
        Assert.Equal(0, Module1.cf);
        Assert.False(Module1.lk());
        Assert.True(Module1.__onexitbegin_app_domain == null && Module1.__onexitend_app_domain == null);
        Assert.True(Module1.cq == null && Module1.cp == null);

        Module1.ky(null, EventArgs.Empty);
        Assert.Equal(0, Module1.cf);
        Assert.False(Module1.lk());
    }
}
