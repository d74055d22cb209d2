/*
 * Keeps one section's values as text in a hash table and converts them on the way in and out.
 * Every typed setter formats its value and goes through the virtual SetString. Every typed getter
 * reads the raw text through AsString and parses it, returning the caller's default when the key
 * is missing or the text does not parse. Join also writes through SetString, so a derived class
 * sees each of those writes; the copy constructor and RemoveKey work on the store directly.
 */
using System;
using System.Globalization;

namespace GalnoRix
{
    /// <summary>
    /// Typed values of one section, kept as text by key (keys ignore case). Booleans are stored
    /// as "1"/"0", numbers and dates in the invariant culture.
    /// </summary>
    public class TCCHProperties
    {
        private readonly TCCHHashTable<string> FValues = new TCCHHashTable<string>(true);

        public TCCHProperties()
        {
        }

        public TCCHProperties(TCCHProperties aProperties)
        {
            // The values go straight into the store: a derived class is not built yet.
            var iterator = aProperties.GetIterator();
            while (iterator.GetNextItem(out string key, out string value))
                FValues[key] = value;
        }

        public int Count => FValues.Count;

        public bool KeyExists(string aKey)
        {
            return FValues.KeyExists(aKey);
        }

        /// <summary>Copies every key of aProperties into this one.</summary>
        public void Join(TCCHProperties aProperties)
        {
            var iterator = aProperties.GetIterator();
            // Keys found in aProperties overwrite keys of the same name here; keys that exist only
            // here stay.
            while (iterator.GetNextItem(out string key, out string value))
                SetString(key, value);
        }

        public void Empty()
        {
            FValues.Empty();
        }

        public ICCHHashIterator<string> GetIterator()
        {
            return FValues.GetIterator();
        }

        public string AsString(string aKey, string aDefaultValue)
        {
            // The getters below pass null as the default, so a missing key reaches their TryParse
            // as null, which fails and yields their own default.
            return FValues.KeyExists(aKey) ? FValues[aKey] : aDefaultValue;
        }

        public int AsInteger(string aKey, int aDefaultValue)
        {
            // NumberStyles.Integer allows surrounding spaces and a sign but no group separators: "
            // -12 " gives -12, while "1,000" or "12.5" gives aDefaultValue.
            return int.TryParse(AsString(aKey, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : aDefaultValue;
        }

        public bool AsBoolean(string aKey, bool aDefaultValue)
        {
            string value = AsString(aKey, null);
            if (value == null) return aDefaultValue;
            value = value.Trim();
            // Besides the "1" that SetBoolean writes, "-1" and "true" in any case read as true; "
            // 0 " trims to "0" and reads false; any other text, such as "yes" or "2", gives
            // aDefaultValue.
            if (value == "1" || value == "-1" || value.Equals("true", StringComparison.OrdinalIgnoreCase)) return true;
            if (value == "0" || value.Equals("false", StringComparison.OrdinalIgnoreCase)) return false;
            return aDefaultValue;
        }

        public decimal AsCurrency(string aKey, decimal aDefaultValue)
        {
            // NumberStyles.Number accepts the invariant group and decimal separators, so
            // "1,234.50" reads as 1234.50.
            return decimal.TryParse(AsString(aKey, null), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal value) ? value : aDefaultValue;
        }

        public DateTime AsDateTime(string aKey, DateTime aDefaultValue)
        {
            // RoundtripKind keeps the Kind of the "o" text written by SetDateTime, so a UTC value
            // written with a trailing "Z" reads back as UTC.
            return DateTime.TryParse(AsString(aKey, null), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime value) ? value : aDefaultValue;
        }

        public virtual bool SetString(string aKey, string aValue)
        {
            FValues[aKey] = aValue;
            // This base store never refuses a write; an override may return false.
            return true;
        }

        public virtual bool SetInteger(string aKey, int aValue)
        {
            return SetString(aKey, aValue.ToString(CultureInfo.InvariantCulture));
        }

        public virtual bool SetBoolean(string aKey, bool aValue)
        {
            return SetString(aKey, aValue ? "1" : "0");
        }

        public virtual bool SetCurrency(string aKey, decimal aValue)
        {
            return SetString(aKey, aValue.ToString(CultureInfo.InvariantCulture));
        }

        public virtual bool SetDateTime(string aKey, DateTime aValue)
        {
            return SetString(aKey, aValue.ToString("o", CultureInfo.InvariantCulture));
        }

        /// <summary>True when the key was there.</summary>
        public virtual bool RemoveKey(string aKey)
        {
            bool existed = FValues.KeyExists(aKey);
            if (existed) FValues.Remove(aKey);
            return existed;
        }
    }
}
