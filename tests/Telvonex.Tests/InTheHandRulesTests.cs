using System;
using System.Reflection;
using InTheHand.Runtime.InteropServices;
using InTheHand.WindowsMobile.PocketOutlook;
using InTheHand.WindowsMobile.PocketOutlook.MessageInterception;
using Xunit;

namespace Brinora.Telvonex.Tests
{
    // Rules under 001's and 002's jobs that need no phone: HRESULT and SMS error mapping, and the
    // interception rule as 002 writes it to the registry and reads it back.
    public class InTheHandRulesTests
    {
        [Theory]
        [InlineData(unchecked((int)0x80004002), typeof(InvalidCastException))]      // E_NOINTERFACE
        [InlineData(unchecked((int)0x80004003), typeof(InvalidOperationException))]  // E_POINTER
        [InlineData(unchecked((int)0x80070057), typeof(ArgumentException))]          // E_INVALIDARG
        [InlineData(unchecked((int)0x8007000E), typeof(OutOfMemoryException))]       // E_OUTOFMEMORY
        [InlineData(unchecked((int)0x80040154), typeof(TypeLoadException))]          // REGDB_E_CLASSNOTREG
        [InlineData(unchecked((int)0x80001234), typeof(InTheHand.Runtime.InteropServices.COMException))]
        public void FailureHResultsMapToTheirExceptions(int hr, Type expected)
        {
            Exception e = Record.Exception(() => Marshal2.ThrowExceptionForHR(hr));
            Assert.IsType(expected, e);
        }

        [Theory]
        [InlineData(0)]                               // S_OK
        [InlineData(1)]                               // S_FALSE
        [InlineData(unchecked((int)0x80004004))]      // E_ABORT
        [InlineData(unchecked((int)0x80070006))]      // E_HANDLE
        [InlineData(unchecked((int)0x80070578))]      // invalid window handle
        public void SuccessAndIgnoredHResultsDoNotThrow(int hr)
        {
            Marshal2.ThrowExceptionForHR(hr);
        }

        [Theory]
        [InlineData(0x82B00007u, typeof(InvalidSmsRecipientException))]  // invalid destination
        [InlineData(0x82B0000Du, typeof(InvalidSmsRecipientException))]  // unassigned number
        [InlineData(0x82B0000Au, typeof(ServiceCenterException))]        // no service centre subscription
        [InlineData(0x82B00000u, typeof(SmsException))]                  // text too large
        [InlineData(0x80004005u, typeof(SmsException))]                  // anything else
        public void SmsSendErrorsMapToTheirExceptions(uint code, Type expected)
        {
            MethodInfo map = typeof(SmsException).Assembly
                .GetType("InTheHand.WindowsMobile.PocketOutlook.MAPIUtilities")
                .GetMethod("ThrowCorrectSmsException", BindingFlags.NonPublic | BindingFlags.Static);
            TargetInvocationException e = Assert.Throws<TargetInvocationException>(() => map.Invoke(null, new object[] { unchecked((int)code) }));
            Assert.IsType(expected, e.InnerException);
            Assert.Equal(unchecked((int)code), ((SmsException)e.InnerException).NativeErrorCode);
        }

        [Fact]
        public void InterceptionRuleReadsBackAsWrittenAndIsReplacedWhole()
        {
            string id = "TelvonexTest_" + Guid.NewGuid().ToString("N");
            MessageInterceptor writer = new MessageInterceptor(InterceptionAction.NotifyAndDelete);
            writer.MessageCondition = new MessageCondition(MessageProperty.Sender, MessagePropertyComparisonType.StartsWith, "+1555", false);
            try
            {
                writer.EnableApplicationLauncher(id, "/bin/true", "--sms");
                // enabling again replaces the rule, its filter subkeys included
                writer.EnableApplicationLauncher(id, "/bin/true", "--again");
                Assert.True(MessageInterceptor.IsApplicationLauncherEnabled(id));

                MessageInterceptor reader = new MessageInterceptor(id);
                Assert.Equal(InterceptionAction.NotifyAndDelete, reader.InterceptionAction);
                Assert.Equal("/bin/true", reader.ApplicationToLaunch);
                Assert.Equal("--again", reader.ApplicationArguments);
                Assert.Equal(MessageProperty.Sender, reader.MessageCondition.Property);
                Assert.Equal(MessagePropertyComparisonType.StartsWith, reader.MessageCondition.ComparisonType);
                Assert.Equal("+1555", reader.MessageCondition.ComparisonValue);
                Assert.False(reader.MessageCondition.CaseSensitive);
            }
            finally
            {
                GC.SuppressFinalize(writer);
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Inbox\Rules\" + id, false);
            }
        }
    }
}
