/*
 * A message-interception condition that pairs a message field (body, subject or sender) with the
 * comparison settings held by the base class, and saves or restores that field in a registry key.
 * Register writes the field name as the key's default value and Read maps it back, so Subject is
 * stored as "Subject" and restored to MessageProperty.Subject. Changes made through Property
 * notify the base via OnChange.
 */
namespace InTheHand.WindowsMobile.PocketOutlook.MessageInterception
{
    using System;
    using InTheHand.Win32;

    public class MessageCondition : MessagingCondition
    {
        private MessageProperty property;

        public MessageCondition()
        {
            this.Property = MessageProperty.Body;
        }

        /// <summary>
        /// Overloads without these arguments use Equal comparison with case sensitivity set to
        /// true.
        /// </summary>
        public MessageCondition(MessageProperty property, string comparisonValue) : base(MessagePropertyComparisonType.Equal, true, comparisonValue)
        {
            this.Property = property;
        }

        public MessageCondition(MessageProperty property, MessagePropertyComparisonType comparisonType, string comparisonValue) : base(comparisonType, true, comparisonValue)
        {
            this.Property = property;
        }

        public MessageCondition(MessageProperty property, MessagePropertyComparisonType comparisonType, string comparisonValue, bool caseSensitive) : base(comparisonType, caseSensitive, comparisonValue)
        {
            this.Property = property;
        }

        internal override void Read(Win32.RegistryKey key)
        {
            string str;
            base.Read(key);
            object obj2 = key.GetValue("");
            if (obj2 != null)
            {
                str = (string)obj2;
                // Only these three names are recognised. Any other stored name throws
                // NotSupportedException, and a missing value leaves the field unchanged.
                switch (str)
                {
                    case "Body":
                        // Assigning the field directly bypasses the Property setter, so reading
                        // from the registry does not call OnChange.
                        this.property = MessageProperty.Body;
                        return;
                    case "Subject":
                        this.property = MessageProperty.Subject;
                        return;
                    case "Sender":
                        this.property = MessageProperty.Sender;
                        return;
                }
                throw new NotSupportedException();
            }
        }

        internal override void Register(Win32.RegistryKey key)
        {
            base.Register(key);
            key.SetValue("", this.property.ToString());
        }

        public MessageProperty Property
        {
            get
            {
                return this.property;
            }
            set
            {
                base.OnChange();
                this.property = value;
            }
        }
    }
}
