using System;
using System.Reflection;
using System.Runtime.InteropServices;
using InTheHand.Runtime.InteropServices;
using InTheHand.WindowsMobile.PocketOutlook;
using InTheHand.WindowsMobile.PocketOutlook.ContextMenus;
using InTheHand.WindowsMobile.PocketOutlook.MessageInterception;
using Xunit;
using VarEnum = InTheHand.Runtime.InteropServices.VarEnum;

namespace Brinora.Telvonex.Tests
{
    // Rules under InTheHand's and InTheHand.WindowsMobile.PocketOutlook's jobs: HRESULT and SMS error mapping, VARIANTs laid out as the
    // device reads them (in the stand-in phone's memory), the interception rule as InTheHand.WindowsMobile.PocketOutlook writes it to
    // the registry and reads it back, and the recurrence fields of each pattern type.
    public class InTheHandRulesTests
    {
        [Theory]
        [InlineData(unchecked((int)0x80004003), typeof(InvalidOperationException))]  // E_POINTER
        [InlineData(unchecked((int)0x80070057), typeof(ArgumentException))]          // E_INVALIDARG
        [InlineData(unchecked((int)0x8007000E), typeof(OutOfMemoryException))]       // E_OUTOFMEMORY
        public void FailureHResultsMapToTheirExceptions(int hr, Type expected)
        {
            Exception e = Record.Exception(() => Marshal2.ThrowExceptionForHR(hr));
            Assert.IsType(expected, e);
        }

        [Theory]
        [InlineData(0)]                               // S_OK
        [InlineData(unchecked((int)0x80070006))]      // E_HANDLE
        [InlineData(unchecked((int)0x80070578))]      // invalid window handle
        public void SuccessAndIgnoredHResultsDoNotThrow(int hr)
        {
            Marshal2.ThrowExceptionForHR(hr);
        }

        [Fact]
        public void VariantsAreLaidOutAsTheDeviceReadsThem()
        {
            IntPtr v = Marshal2.AllocHGlobal(16);
            try
            {
                Marshal2.GetNativeVariantForObject(true, v);
                Assert.Equal((short)VarEnum.VT_BOOL, Marshal.ReadInt16(v));
                Assert.Equal((short)-1, Marshal.ReadInt16(v, 8));    // VARIANT_TRUE

                Marshal2.GetNativeVariantForObject(new DateTime(1900, 1, 1, 12, 0, 0), v);
                Assert.Equal((short)VarEnum.VT_DATE, Marshal.ReadInt16(v));
                Assert.Equal(2.5, BitConverter.Int64BitsToDouble(Marshal.ReadInt64(v, 8)));

                // a DECIMAL is held inline: scale 4 and the sign bit, Hi32, then Lo64
                Marshal2.GetNativeVariantForObject(-12.3456m, v);
                Assert.Equal(new long[] { (short)VarEnum.VT_DECIMAL, 0x8004, 0, 123456 }, new long[] { Marshal.ReadInt16(v), (ushort)Marshal.ReadInt16(v, 2), Marshal.ReadInt32(v, 4), Marshal.ReadInt64(v, 8) });

                Marshal2.GetNativeVariantForObject(new byte[] { 7, 8, 9 }, v);
                Assert.Equal((short)(VarEnum.VT_UI1 | VarEnum.VT_ARRAY), Marshal.ReadInt16(v));
                IntPtr sa = Marshal2.ReadIntPtr(v, 8);
                // SAFEARRAY: cDims 1, cbElements 1, pvData, bound { cElements 3, lLbound 0 }
                Assert.Equal(new int[] { 1, 1, 3, 0 }, new int[] { Marshal.ReadInt16(sa, 0), Marshal.ReadInt32(sa, 4), Marshal.ReadInt32(sa, 16), Marshal.ReadInt32(sa, 20) });
                Assert.Equal(9, Marshal.ReadByte(Marshal2.ReadIntPtr(sa, 12), 2));
                Marshal2.FreeHGlobal(sa);
            }
            finally
            {
                Marshal2.FreeHGlobal(v);
            }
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

        [Fact]
        public void TransientRegistrationsGoWithTheirLastHandler()
        {
            Assert.NotNull(InTheHandJobTests.DeviceDir);
            MessageInterceptor interceptor = new MessageInterceptor(InterceptionAction.Notify);
            MessageInterceptorEventHandler received = delegate { };
            interceptor.MessageReceived += received;
            string rule = interceptor.ApplicationLaunchId;
            Assert.True(MessageInterceptor.IsApplicationLauncherEnabled(rule));
            interceptor.MessageReceived -= received;
            Assert.False(MessageInterceptor.IsApplicationLauncherEnabled(rule));
            interceptor.Dispose();

            MenuExtension menu = new MenuExtension("Test", ExtensibleMenu.Tasks);
            MenuExtensionEventHandler click = delegate { };
            menu.Click += click;
            menu.Click -= click;
            menu.Dispose();
        }

        [Theory]
        [InlineData(RecurrenceType.Daily)]
        [InlineData(RecurrenceType.Weekly)]
        [InlineData(RecurrenceType.Monthly)]
        [InlineData(RecurrenceType.MonthByNumber)]
        [InlineData(RecurrenceType.Yearly)]
        [InlineData(RecurrenceType.YearByNumber)]
        public void RecurrenceFieldsOfEachTypeSurviveTheStore(RecurrenceType type)
        {
            PocketOutlookJobTests.PhoneFiles();
            using (OutlookSession session = new OutlookSession())
            {
                Task task = session.Tasks.Items.AddNew();
                task.Subject = "Recurs " + type;
                task.StartDate = new DateTime(2027, 1, 4);
                TaskRecurrence pattern = task.RecurrencePattern;
                pattern.RecurrenceType = type;
                if (type <= RecurrenceType.MonthByNumber)
                    pattern.Interval = 3;
                if (type == RecurrenceType.Weekly || type == RecurrenceType.MonthByNumber || type == RecurrenceType.YearByNumber)
                    pattern.DaysOfWeekMask = DaysOfWeek.Tuesday | DaysOfWeek.Friday;
                if (type == RecurrenceType.MonthByNumber || type == RecurrenceType.YearByNumber)
                    pattern.Instance = WeekOfMonth.Last;
                if (type == RecurrenceType.Monthly || type == RecurrenceType.Yearly)
                    pattern.DayOfMonth = 17;
                if (type == RecurrenceType.Yearly || type == RecurrenceType.YearByNumber)
                    pattern.MonthOfYear = Month.October;
                pattern.Occurrences = 6;
                task.Update();

                Task read = new Task(task.ItemId);
                try
                {
                    TaskRecurrence back = read.RecurrencePattern;
                    Assert.True(read.IsRecurring);
                    Assert.Equal(type, back.RecurrenceType);
                    Assert.Equal(6, back.Occurrences);
                    if (type <= RecurrenceType.MonthByNumber)
                        Assert.Equal(3, back.Interval);
                    else
                        Assert.Throws<NotSupportedException>(() => back.Interval);
                    if (type == RecurrenceType.Weekly || type == RecurrenceType.MonthByNumber || type == RecurrenceType.YearByNumber)
                        Assert.Equal(DaysOfWeek.Tuesday | DaysOfWeek.Friday, back.DaysOfWeekMask);
                    else
                        Assert.Throws<NotSupportedException>(() => back.DaysOfWeekMask);
                    if (type == RecurrenceType.MonthByNumber || type == RecurrenceType.YearByNumber)
                        Assert.Equal(WeekOfMonth.Last, back.Instance);
                    if (type == RecurrenceType.Monthly || type == RecurrenceType.Yearly)
                        Assert.Equal(17, back.DayOfMonth);
                    else
                        Assert.Throws<NotSupportedException>(() => back.DayOfMonth);
                    if (type == RecurrenceType.Yearly || type == RecurrenceType.YearByNumber)
                        Assert.Equal(Month.October, back.MonthOfYear);
                }
                finally
                {
                    read.Delete();
                }
            }
        }

        [Fact]
        public void ADeletedOccurrenceIsAnExceptionWithoutAppointment()
        {
            PocketOutlookJobTests.PhoneFiles();
            using (OutlookSession session = new OutlookSession())
            {
                Appointment series = session.Appointments.Items.AddNew();
                DateTime start = new DateTime(2027, 2, 1, 9, 0, 0);
                series.Subject = "Daily";
                series.Start = start;
                series.Duration = TimeSpan.FromMinutes(30);
                series.RecurrencePattern.RecurrenceType = RecurrenceType.Daily;
                series.RecurrencePattern.Occurrences = 3;
                series.Update();
                try
                {
                    series.RecurrencePattern.GetOccurrence(start.AddDays(1)).Delete();

                    RecurrenceException exception = ((Appointment)PimItem.FromItemId(series.ItemId)).RecurrencePattern.Exceptions[0];
                    Assert.True(exception.Deleted);
                    Assert.Equal(start.AddDays(1).Date, exception.OriginalDate.Date);
                    Assert.Null(exception.AppointmentItem);
                }
                finally
                {
                    series.Delete();
                }
            }
        }
    }
}
