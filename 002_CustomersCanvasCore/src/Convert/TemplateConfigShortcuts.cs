/*
 * Maps combined "shortcut|marker" keys to frame configs so callers can look a config up by either
 * half. The first lookup builds two reverse indexes from the keys present at that moment and never
 * rebuilds them, so all entries should be added before any lookup.
 */
using System.Collections.Generic;

namespace CustomersCanvas.Core.Convert
{
    public class TemplateConfigShortcuts : Dictionary<string, TemplateConfig.FrameConfig>
    {
        /// <summary>
        /// Maps each marker to its full key. It stays null until the first lookup builds it along
        /// with the shortcut index.
        /// </summary>
        private Dictionary<string, string> _byMarkerNameDic = null;
        private Dictionary<string, string> _byShortcutNameDic = null;

        public bool ContainsMarker(string markerName)
        {
            InitDictionaries();
            return _byMarkerNameDic.ContainsKey(markerName);
        }

        public bool ContainsShortcut(string shortcutName)
        {
            InitDictionaries();
            return _byShortcutNameDic.ContainsKey(shortcutName);
        }

        public TemplateConfig.FrameConfig GetConfig(string shortcut)
        {
            InitDictionaries();
            string key;
            // Markers are checked before shortcuts, so a name that appears as both resolves
            // through its marker entry.
            if (_byMarkerNameDic.ContainsKey(shortcut) == true)
                key = _byMarkerNameDic[shortcut];
            else if (_byShortcutNameDic.ContainsKey(shortcut) == true)
                key = _byShortcutNameDic[shortcut];
            else
                return null;

            return this[key];
        }

        private void InitDictionaries()
        {
            if (_byMarkerNameDic != null)
                return;

            _byMarkerNameDic = new Dictionary<string, string>();
            _byShortcutNameDic = new Dictionary<string, string>();
            foreach (string key in this.Keys)
            {
                // For "a|b|c", "a" becomes the shortcut, "b" the marker, and "c" is ignored. Keys
                // without '|' are left out of both indexes.
                var pieces = key.Split('|');
                if (pieces.Length > 1)
                {
                    var shortcut = pieces[0];
                    var marker = pieces[1];
                    // Add throws if two keys share a marker or a shortcut.
                    _byMarkerNameDic.Add(marker, key);
                    _byShortcutNameDic.Add(shortcut, key);
                }
            }
        }
    }
}
