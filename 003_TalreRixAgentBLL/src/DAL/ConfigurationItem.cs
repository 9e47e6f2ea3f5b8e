/*
 * Wraps one configuration row as a typed value. The first GetValue reads the raw string through
 * ConfigurationFactory.GetOption, parses it in UpdateValue and caches the result. SetValue writes
 * the value's string form through UpdateValueInDb and replaces the cache, and the factory calls
 * UpdateValue directly to refresh the cache after its own writes. Only int, bool, string, Guid and
 * DateTime are handled.
 */
using System;
using TalreRix.AgentBLL.DAL.Factories;

namespace TalreRix.AgentBLL.DAL
{
    // Класс предназначен для упрощения работы с конфигурацией настроек:
    // - непосредственного доступа к таблице ConfigurationItems не будет
    // - будет кэширование значения, автоматическое преобразование к нужному типу
    public class ConfigurationItem<T>
    {
        private readonly T DefaultValue;
        private readonly int ItemId;

        private ConfigurationFactory ConfigFactory;
        private bool WasExtracted;
        /// <summary>
        /// Boxed parsed value, which is null until the first read or write.
        /// </summary>
        private object Value;

        public ConfigurationItem(ConfigurationFactory configFactory, T defaultValue, int itemId)
        {
            ConfigFactory = configFactory;
            DefaultValue = defaultValue;
            ItemId = itemId;
        }

        /// <summary>
        /// SetValue does not set WasExtracted, so the first GetValue after a write still reloads
        /// and reparses the stored text.
        /// </summary>
        public T GetValue()
        {
            if (!WasExtracted)
            {
                string value = ConfigFactory.GetOption(ItemId);
                UpdateValue(value);
                WasExtracted = true;
            }
            return (T)Value;
        }

        /// <summary>
        /// Text that cannot be parsed falls back to DefaultValue for int, bool, Guid and DateTime.
        /// Any other T throws NotSupportedException here, on first use rather than at construction.
        /// </summary>
        internal void UpdateValue(string value) 
        {
            if (typeof(T) == typeof(int))
            {
                int valueInt;
                if (!int.TryParse(value, out valueInt))
                    Value = DefaultValue;
                else
                    Value = valueInt;
            }
            else if (typeof(T) == typeof(bool))
            {
                // Accepts "1" and "0" as well as the text that bool.TryParse takes without regard
                // to case, such as the "True" written by SetValue.
                if (value == "1")
                    Value = true;
                else
                    if (value == "0")
                        Value = false;
                    else
                    {
                        bool valueBool;
                        if (!bool.TryParse(value, out valueBool))
                            Value = DefaultValue;
                        else
                            Value = valueBool;
                    }
            }
            else if (typeof(T) == typeof(string))
            {
                // Stored as read with no fallback, so DefaultValue is never used for strings, and
                // a missing row yields the empty string from GetOption.
                Value = value;
            }
            else if (typeof(T) == typeof(Guid))
            {
                if (String.IsNullOrEmpty(value))
                {
                    Value = DefaultValue;
                }
                else
                {
                    try
                    {
                        Value = new Guid(value);
                    }
                    catch (FormatException)
                    {
                        Value = DefaultValue;
                    }
                }
            }
            else if (typeof(T) == typeof(DateTime))
            {
                if (String.IsNullOrEmpty(value))
                {
                    Value = DefaultValue;
                }
                else
                {
                    try
                    {
                        // Parses with the current culture, the same culture that DateTime.ToString
                        // uses in SetValue.
                        Value = DateTime.Parse(value);
                    }
                    catch (FormatException)
                    {
                        Value = DefaultValue;
                    }
                }
            }
            else
            {
                throw new NotSupportedException(typeof(T).ToString());
            }
        }

        public void SetValue(T value)
        {
            // Skips the database write when the cached value already equals the new one. Value is
            // null before any read, so the first call always writes.
            if (Value != null && Value.Equals(value)) return;
            ConfigFactory.UpdateValueInDb(ItemId, value.ToString());
            Value = value;
        }
    }
}
