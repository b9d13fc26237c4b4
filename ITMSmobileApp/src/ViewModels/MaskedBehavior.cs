/*
 * Formats an Entry's text as the user types, inserting the mask's fixed characters and capping the
 * length at the mask's length. Setting Mask records each non-X position with its literal
 * character, and each text change inserts any literal missing at its position.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ITMSmobileApp.ViewModels
{
    public class MaskedBehavior : Behavior<Entry>
    {
        private IDictionary<int, char> _positions;
        private string _mask = "";

        public string Mask
        {
            get => _mask;
            set
            {
                _mask = value;
                SetPositions();
            }
        }

        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        void SetPositions()
        {
            if (string.IsNullOrEmpty(Mask))
            {
                _positions = null;
                return;
            }

            Dictionary<int, char> positions = new Dictionary<int, char>();
            // e.g. the mask "XXX-XXXX" stores only position 3 with '-'.
            for (int i = 0; i < Mask.Length; i++)
            {
                if (Mask[i] != 'X')
                {
                    positions.Add(i, Mask[i]);
                }
            }
            _positions = positions;
        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            var entry = sender as Entry;
            var text = entry.Text;

            if (string.IsNullOrWhiteSpace(text) || _positions == null)
            {
                return;
            }

            // Longer text loses its last character; the resulting change re-enters this handler
            // with the trimmed text.
            if (text.Length > _mask.Length)
            {
                entry.Text = text.Remove(text.Length - 1);
                return;
            }

            foreach (KeyValuePair<int, char> position in _positions)
            {
                // e.g. with the mask "XXX-XXXX", typing "1234" finds '4' at position 3, and the
                // text becomes "123-4".
                if (text.Length >= position.Key + 1)
                {
                    var value = position.Value.ToString();
                    if (text.Substring(position.Key, 1) != value)
                    {
                        text = text.Insert(position.Key, value);
                    }
                }
            }
            if (entry.Text != text)
            {
                // Setting Text fires TextChanged again, which then finds every literal in place
                // and changes nothing more; doubled hyphens are collapsed to one.
                entry.Text = text.Replace("--", "-");
            }
        }
    }
}
