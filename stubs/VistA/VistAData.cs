// Stand-in for the VistA server's VistALink and RPC broker listeners: the data it answers from, read from its data file (VistA.xml).
using System;
using System.Collections.Generic;
using System.Xml;

namespace VBECS.Stubs.VistA
{
    /// <summary>
    /// What the stand-in knows: the sign-on setup and texts, the divisions, the accession areas and the users
    /// </summary>
    internal sealed class VistAData
    {
        public string ServerName;
        public string Volume;
        public string Uci;
        public string Device;
        public string NumberOfAttempts;
        public string IntroText;
        public bool BrokerSignOn;
        public readonly List<string> PostSignInLines = new List<string>();
        public readonly List<KeyValuePair<string, string>> Divisions = new List<KeyValuePair<string, string>>();
        public readonly List<KeyValuePair<string, string>> AccessionAreas = new List<KeyValuePair<string, string>>();
        public readonly List<VistAUser> Users = new List<VistAUser>();

        /// <summary>
        /// Reads the data file
        /// </summary>
        public static VistAData Load(string dataFile)
        {
            // Users, divisions and accession areas come from this XML file, read once at start;
            // the real VistA server keeps them in its own database, and changes made to these
            // objects here never reach the file.
            var document = new XmlDocument();
            document.Load(dataFile);
            var root = document.DocumentElement;
            if (root == null || root.Name != "VistA")
            {
                throw new FormatException(dataFile + ": the document element must be <VistA>");
            }

            var data = new VistAData
            {
                ServerName = root.GetAttribute("serverName"),
                Volume = root.GetAttribute("volume"),
                Uci = root.GetAttribute("uci"),
                Device = root.GetAttribute("device"),
                NumberOfAttempts = root.HasAttribute("numberOfAttempts") ? root.GetAttribute("numberOfAttempts") : "3",
                BrokerSignOn = root.GetAttribute("brokerSignOn") != "false",
                IntroText = root["IntroText"] != null ? root["IntroText"].InnerText.Trim() : string.Empty
            };
            foreach (XmlElement line in root.SelectNodes("PostSignInText/Line"))
            {
                data.PostSignInLines.Add(line.InnerText);
            }
            foreach (XmlElement division in root.SelectNodes("Division"))
            {
                data.Divisions.Add(new KeyValuePair<string, string>(division.GetAttribute("code"), division.GetAttribute("name")));
            }
            foreach (XmlElement area in root.SelectNodes("AccessionArea"))
            {
                data.AccessionAreas.Add(new KeyValuePair<string, string>(area.GetAttribute("id"), area.GetAttribute("name")));
            }
            foreach (XmlElement user in root.SelectNodes("User"))
            {
                data.Users.Add(new VistAUser
                {
                    Duz = user.GetAttribute("duz"),
                    AccessCode = user.GetAttribute("access"),
                    VerifyCode = user.GetAttribute("verify"),
                    FirstName = user.GetAttribute("firstName"),
                    LastName = user.GetAttribute("lastName"),
                    Initials = user.GetAttribute("initials"),
                    BloodBank = user.GetAttribute("bloodBank") == "true",
                    VerifyExpired = user.GetAttribute("verifyExpired") == "true",
                    Divisions = user.GetAttribute("divisions").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                });
            }
            return data;
        }
    }

    /// <summary>
    /// A VistA user; the verify code and its expired flag change when the user changes the verify code
    /// </summary>
    internal sealed class VistAUser
    {
        public string Duz;
        public string AccessCode;
        /// <summary>
        /// Held as plain text and matched against the text the client sends, whereas the real VistA
        /// server stores only a hash of the verify code.
        /// </summary>
        public string VerifyCode;
        public string FirstName;
        public string LastName;
        public string Initials;
        public bool BloodBank;
        public bool VerifyExpired;
        public string[] Divisions;
    }
}
