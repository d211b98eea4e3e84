using Xunit;
namespace UI.Tests
{
    public class Scratch
    {
        [Fact]
        public void LoadConfirmationViewModel()
        {
            var t = typeof(Renravel.UI.Common.UserControls.MessageBox.ConfirmationMessageBoxViewModel);
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
            var o = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(t);
        }
        [Fact]
        public void LoadBootstrapperAssemblyInitializerOnly()
        {
            var c = new Unity.UnityContainer();
            new Renravel.Common.AssemblyInitializer(c).Initialize();
        }
    }
}
