using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using static WPPXNA.WPP;
using System.Net;
using System.Globalization;

namespace WPPXNA.Elements
{
    // This class represents settings for a user that is playing the game.  These settings
    // will be persisted to establish settings from session to session.  Included are
    // - the display resolution the game should present on a number of devices
    // which resolution should start up with next time the game is launched
    // - music volume (0 - 100)
    // - sound volume (0 - 100)
    // - is full screen mode or not

    public class UserSettings : Element
    {
        // flags whether this UserSettings object has state that
        // has not been written to persistent storage
        public bool _bDirty;


        // thse values are persisted
        protected DisplaySize _persistedDisplaySize;
        protected bool _isFullScreen;
        protected float _musicVolume;
        protected float _soundVolume;
        protected bool _writeNetLog;

        protected IPAddress _ipaToUse;      // which IP addy the user would like to use when launchign the netserver
        public List<IPAddress> _ipaToIgnore;   // any IP's the user would like us ot ignore (typically VPN ADDRESS'ES);

        protected Int16 _netGamePort;

        public UserSettings() : base("usersettings")
        {
            _persistedDisplaySize = DisplaySize.mNatural;
            _isFullScreen = false;
            _musicVolume = 1;
            _soundVolume = 1;
            _ipaToUse = IPAddress.Any;
            _netGamePort = 1941;
            _ipaToIgnore = new List<IPAddress>();
            // Dirty at the start, so default settings are written out at least once.
            _bDirty = true;
        }
        public DisplaySize PersistedDisplaySize
        {
            get
            {
                return _persistedDisplaySize;
            }
            set
            {
                if (_persistedDisplaySize != value)
                {
                    _bDirty = true;
                }
                _persistedDisplaySize = value;
            }
        }

        public bool IsFullScreen
        {
            get
            {
                return _isFullScreen;
            }
            set
            {
                if (_isFullScreen != value)
                {
                    _bDirty = true;
                }
                _isFullScreen = value;
            }
        }
        public float MusicVolume
        {
            get
            {
                return _musicVolume;
            }
            set
            {
                if (_musicVolume != value)
                {
                    _bDirty = true;
                }
                _musicVolume = value;
            }
        }

        public float SoundVolume
        {
            get
            {
                return _soundVolume;
            }
            set
            {
                if (_soundVolume != value)
                {
                    _bDirty = true;
                }
                _soundVolume = value;
            }
        }

        /// <summary>
        /// The natural display size means the default screen resolution.
        /// </summary>
        public Boolean UseDefaultScreenResolution
        {
            get
            {
                return _persistedDisplaySize == DisplaySize.mNatural;
            }
        }

        public Boolean IsMusicOn
        {
            get
            {
                return _musicVolume > 0;
            }
            // Turning music on sets the volume to full (1.0) and loses any custom level; a change
            // marks the settings dirty, as MusicVolume does.
            set
            {
                if (value)
                {
                    MusicVolume = 1.0f;
                }
                else
                {
                    MusicVolume = 0.0f;
                }
            }
        }

        public Boolean IsSoundOn
        {
            get
            {
                return _soundVolume > 0;
            }
            set
            {
                if (value)
                {
                    SoundVolume = 1.0f;
                }
                else
                {
                    SoundVolume = 0f;
                }
            }
        }

        public Boolean WriteNetLog
        {
            get
            {
                // Always returns false, but the stored value is still set and saved.
                return false; // we don't want anyone using this for now
            }
            set
            {
                if (_writeNetLog != value)
                {
                    _bDirty = true;
                }
                _writeNetLog = value;
            }
        }

        public IPAddress IPAToUse
        {
            get
            {
                return _ipaToUse;
            }
            set
            {
                // we will allow a user to clear their choice by setting it to 0.0.0.0
                if (!object.Equals(_ipaToUse, value))
                {
                    _bDirty = true;
                }
                _ipaToUse = value;
            }
        }

        protected void AddIPAToIgnore(IPAddress ipaToIgnore)
        {
            // we never want to allow people to insert 0.0.0.0 or 255.255.255.255 or the IP they choose to USE as they should not be ignoring their chosen IPA to use
            if (!IPAddress.Any.Equals(ipaToIgnore) && !IPAddress.None.Equals(ipaToIgnore) && !object.Equals(ipaToIgnore, _ipaToUse))
            {
                _ipaToIgnore.Add(ipaToIgnore);
            }
        }

        public short NetGamePort
        {
            get
            {
                return _netGamePort;
            }
            set
            {
                if (_netGamePort != value)
                {
                    _bDirty = true;
                }
                _netGamePort = value;
            }
        }

        public override void SetAttribute(string AttrName, string AttrValue)
        {
            base.SetAttribute(AttrName, AttrValue);
            if (ciCompare.Compare(AttrName, "_persistedDisplaySize") == 0)
            {
                _persistedDisplaySize = (DisplaySize) Enum.Parse(typeof(DisplaySize), AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "_isFullScreen") == 0)
            {
                _isFullScreen = Boolean.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "_musicVolume") == 0)
            {
                _musicVolume = float.Parse(AttrValue, CultureInfo.InvariantCulture);
            }
            else if (ciCompare.Compare(AttrName, "_soundVolume") == 0)
            {
                _soundVolume = float.Parse(AttrValue, CultureInfo.InvariantCulture);
            }
            else if (ciCompare.Compare(AttrName, "WriteNetLog") == 0)
            {
                _writeNetLog = Boolean.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "NetGamePort") == 0)
            {
                _netGamePort = Int16.Parse(AttrValue);
            }
            else if (ciCompare.Compare(AttrName, "IPAToUse") == 0)
            {
                try
                {
                    _ipaToUse = IPAddress.Parse(AttrValue);
                }
                catch
                {
                    // An unreadable address falls back to Any, the same as having no choice.
                    _ipaToUse = IPAddress.Any;
                }
            }
            else if (AttrName.Contains("IPAToIgnore"))
            {
                try
                {
                    AddIPAToIgnore(IPAddress.Parse(AttrValue));
                }
                catch
                {
                    // user had tried to set something into IPA to ignore that was not an actual IPA
                    // we will punt at this time.
                }
            }
            // Settings are clean after any attribute is loaded, even one that failed to parse.
            _bDirty = false;
        }

        protected override void WriteAttributes(XmlWriter writer)
        {
            base.WriteAttributes(writer);
            WriteAttributeNameValue(writer, "_persistedDisplaySize", _persistedDisplaySize.ToString());
            WriteAttributeNameValue(writer, "_isFullScreen", _isFullScreen.ToString());
            // The volumes are written and read back in the invariant culture's float format.
            WriteAttributeNameValue(writer, "_musicVolume", _musicVolume.ToString(CultureInfo.InvariantCulture));
            WriteAttributeNameValue(writer, "_soundVolume", _soundVolume.ToString(CultureInfo.InvariantCulture));
            if (_writeNetLog) // don't want anyone using this for too long so only writing people out if they have already set this
            {
                WriteAttributeNameValue(writer, "WriteNetLog", _writeNetLog.ToString());
            }
            WriteAttributeNameValue(writer, "NetGamePort", _netGamePort.ToString());
            WriteAttributeNameValue(writer, "IPAToUse", _ipaToUse.ToString());
            // we do offer a list of IP's that we should ignore, mostly used to deal with VPN software that loads a virtual NIC, we want to be able to save a predetermined list
            if (_ipaToIgnore.Count > 0)
            {
                uint i = 1;
                foreach (IPAddress ipaToIgnore in _ipaToIgnore)
                {
                    WriteAttributeNameValue(writer, "IPAToIgnore" + i.ToString(), ipaToIgnore.ToString());
                    i++;
                }
            }
        }

        public bool WriteSettingsToStream(Stream stream)
        {
            bool ret = false;

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = "    ";
            settings.NewLineOnAttributes = true;

            XmlWriter writer = XmlWriter.Create(stream, settings);
            if (writer != null)
            {
                WriteNode(writer);
                writer.Flush();
                writer.Close();
                ret = true;
            }
            // Settings are marked clean even when no writer could be created.
            _bDirty = false;
            return ret;
        }
    }
}
