using System;
using Xunit;

public unsafe class StartupTests
{
    [Fact]
    public void ModuleStartsOnFirstUseAndUnloadsOnce()
    {
        // The first call into the module runs its start-up. With dimension 0 no coordinate is
        // read, so null points serve.
        Module1.annDist(0, null, null);
        Assert.Equal(1, Module1.started);
        Assert.Equal(1, Module1.userCount);
        Assert.True(Module1.hasExitListHandle());
        // Start-up leaves exactly one entry on the app-domain exit list.
        Assert.Equal(1, Module1.__onexitend_app_domain - Module1.__onexitbegin_app_domain);

        Module1.domainUnload(null, EventArgs.Empty);
        Assert.Equal(1, Module1.unloading);
        Assert.Equal(0, Module1.userCount);
        Assert.False(Module1.hasExitListHandle());
        Assert.True(Module1.__onexitbegin_app_domain == null && Module1.__onexitend_app_domain == null);
        Assert.True(Module1.__onexitbegin_m == null && Module1.__onexitend_m == null);

        // A second unload must leave the count and handle as they were.
        Module1.domainUnload(null, EventArgs.Empty);
        Assert.Equal(0, Module1.userCount);
        Assert.False(Module1.hasExitListHandle());
    }
}
