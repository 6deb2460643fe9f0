/*
 * Models a division as a validated ien, name and number, and moves it to and from a Division XML
 * element whose optional default attribute must read true. DivisionInfoCollection stores divisions
 * keyed by ien in insertion order and keeps one default. That default is the first entry added,
 * replaced by any later entry added with makeDefault. Its Parse reads every child of the single
 * Divisions element through DivisionInfo.Parse and passes each parsed flag to Add, turning
 * ArgumentExceptions from validation or duplicate iens into XmlParseException.
 * WriteDivisionsListToXml writes the same shape back, flagging only the entry that is the default
 * instance.
 */
using System;
using System.Xml;
using System.Collections.Specialized;

namespace renrelio.vbecs.DAL.VistALink.OpenLibrary
{
	public class DivisionInfo
	{
        private string _ien;
        private string _name;
        private string _number;

        private const string XMLCONSTS_SINGLE_DIVISION_NODE_NAME = "Division";
        private const string XMLCONSTS_IEN_DIV_ATTRIBUTE_NAME = "ien";
        private const string XMLCONSTS_NAME_DIV_ATTRIBUTE_NAME = "divName";
        private const string XMLCONSTS_NUMBER_DIV_ATTRIBUTE_NAME = "divNumber";
        private const string XMLCONSTS_DEFAULT_DIV_ATTRIBUTE_NAME = "default";
        private const string XMLCONSTS_TRUE = "true";
		
		/// <summary>
		/// Each value must be non-null and hold at least one non-space character: null throws
		/// ArgumentNullException, while "" or "  " throws ArgumentOutOfRangeException. Values are
		/// stored untrimmed, so " 5 " keeps its spaces.
		/// </summary>
		public DivisionInfo(string ien, string name, string number)
		{
            if (ien == null)
            {
                throw new ArgumentNullException(XMLCONSTS_IEN_DIV_ATTRIBUTE_NAME);
            }
            else if (ien.Trim() == string.Empty)
            {
                throw new ArgumentOutOfRangeException(XMLCONSTS_IEN_DIV_ATTRIBUTE_NAME, 
                    SR.Exceptions.ParameterCannotBeBlankOrSpacesOnly("Internal entry number of division "));
            }

            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            else if (name.Trim() == string.Empty)
            {
                throw new ArgumentOutOfRangeException("name",
                    SR.Exceptions.ParameterCannotBeBlankOrSpacesOnly("Division name "));
            }

            if (number == null)
            {
                throw new ArgumentNullException("number");
            }
            else if (number.Trim() == string.Empty)
            {
                throw new ArgumentOutOfRangeException("number",
                    SR.Exceptions.ParameterCannotBeBlankOrSpacesOnly("Division number "));
            }

            _ien = ien;
            _name = name;
            _number = number;
		}
        #region IDivisionInfo members
        public string Ien
		{
            get { return _ien; }
		}

        public string Name
		{
            get { return _name; }
		}

        public string Number
		{
            get { return _number; }
		}
        #endregion

        /// <summary>
        /// Picks the Division element below rootElement by tag name through XmlUtility and parses
        /// it, discarding its default flag.
        /// </summary>
        public static DivisionInfo ParseFindChildNodeByUniqueTagName(XmlElement rootElement)
        {
            if (rootElement == null)
            {
                throw new ArgumentNullException("rootElement");
            }
            return Parse(XmlUtility.ParseGetRequiredElementByUniqueTagName(rootElement, XMLCONSTS_SINGLE_DIVISION_NODE_NAME));
        }

	    public static DivisionInfo Parse(XmlNode divisionNode)
	    {
	        bool dummy;
            return Parse(divisionNode, out dummy);
	    }

	    /// <summary>
	    /// The default flag comes from the attribute's presence alone, after which its value is
	    /// required to be true. Any ArgumentException from reading the attributes or from the
	    /// constructor's blank checks, such as an all-space divName, is rewrapped as
	    /// XmlParseException naming the element.
	    /// </summary>
	    public static DivisionInfo Parse(XmlNode divisionNode, out bool markedAsDefault)
        {
            if (divisionNode == null)
            {
                throw new ArgumentNullException("divisionNode");
            }
            XmlElement divElement = XmlUtility.ParseValidateConvertNodeToElement(divisionNode, XMLCONSTS_SINGLE_DIVISION_NODE_NAME);

            // Check if this is the default division
            markedAsDefault = divElement.HasAttribute(XMLCONSTS_DEFAULT_DIV_ATTRIBUTE_NAME);
            if (markedAsDefault)
            {
                XmlUtility.ParseCheckRequiredAttributeValue(divElement, XMLCONSTS_DEFAULT_DIV_ATTRIBUTE_NAME, XMLCONSTS_TRUE);
            }
            try
            {
                return new DivisionInfo(XmlUtility.ParseGetRequiredAttributeValue(divElement, XMLCONSTS_IEN_DIV_ATTRIBUTE_NAME),
                    XmlUtility.ParseGetRequiredAttributeValue(divElement, XMLCONSTS_NAME_DIV_ATTRIBUTE_NAME),
                    XmlUtility.ParseGetRequiredAttributeValue(divElement, XMLCONSTS_NUMBER_DIV_ATTRIBUTE_NAME));
            }
            catch (ArgumentException ex)
            {
                throw new XmlParseException(SR.Exceptions.XmlDeserializationFailedDueToInnerException(
                    typeof(DivisionInfo).Name, divElement.Name), ex);
            }
        }

        public void WriteDivisionInfoToXml(XmlWriter writer)
        {
            WriteDivisionInfoToXml(writer, false);
        }

        /// <summary>
        /// Writes ien, divName and divNumber in that order and adds default only when asked; for
        /// example ien 12, name Main and number 500 with markDefault give a Division element with
        /// ien="12" divName="Main" divNumber="500" default="true".
        /// </summary>
        public void WriteDivisionInfoToXml(XmlWriter writer, bool markDefault)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            writer.WriteStartElement(XMLCONSTS_SINGLE_DIVISION_NODE_NAME);
            writer.WriteAttributeString(XMLCONSTS_IEN_DIV_ATTRIBUTE_NAME, _ien);
            writer.WriteAttributeString(XMLCONSTS_NAME_DIV_ATTRIBUTE_NAME, _name);
            writer.WriteAttributeString(XMLCONSTS_NUMBER_DIV_ATTRIBUTE_NAME, _number);
            if (markDefault)
            {
                writer.WriteAttributeString(XMLCONSTS_DEFAULT_DIV_ATTRIBUTE_NAME, XMLCONSTS_TRUE);
            }
            writer.WriteEndElement();
        }
	}

    /// <summary>
    /// The base class's parameterless constructor compares keys case-insensitively, so iens that
    /// differ only in letter case count as the same key.
    /// </summary>
    public class DivisionInfoCollection : NameObjectCollectionBase
    {
        /// <summary>
        /// Null only while the collection is empty. Adding A and then B leaves A as the default;
        /// adding C with makeDefault afterwards moves it to C.
        /// </summary>
        private DivisionInfo _defaultDivisionInfo;

        private const string XMLCONSTS_DIVISIONS_NODE_NAME = "Divisions";

        #region Constructors
        public DivisionInfoCollection() {}
        #endregion

        #region Public methods
        public DivisionInfo Add(DivisionInfo infoToAdd, bool makeDefault)
        {
            if (infoToAdd == null)
            {
                throw new ArgumentNullException("infoToAdd");
            }
            else if (BaseGet(infoToAdd.Ien) != null)
            {
                throw new ArgumentException(SR.Exceptions.DivisionInfoCollectionDuplicateIEN(infoToAdd.Ien));
            }
            BaseAdd(infoToAdd.Ien, infoToAdd);
            // The first entry always becomes the default, so a non-empty collection never has a
            // null default.
            if (_defaultDivisionInfo == null || makeDefault)
            {
                _defaultDivisionInfo = infoToAdd;
            }
            return infoToAdd;
        }

        /// <summary>
        /// Constructor validation errors surface here unchanged, before the collection is touched.
        /// </summary>
        public DivisionInfo Add(string ien, string name, string number, bool makeDefault)
        {
            DivisionInfo divToAdd = new DivisionInfo(ien, name, number);
            return this.Add(divToAdd, makeDefault);
        }

        public virtual void WriteDivisionsListToXml(XmlWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            writer.WriteStartElement(XMLCONSTS_DIVISIONS_NODE_NAME);
            for (int i = 0; i < this.Count; i++)
            {
                // Note that we would compare by IENs here instead if we weren't dealing with strings, 
                // which could contain case-differing strings otherwise matching.
                this[i].WriteDivisionInfoToXml(writer, (this[i] == this.DefaultDivisionInfo));
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Defaults follow Add's rules: with no child marked default the first child wins, with
        /// several marked the last one wins, and an empty Divisions element yields an empty
        /// collection whose default is null.
        /// </summary>
        public static DivisionInfoCollection Parse(XmlElement parentElement)
        {
            if (parentElement == null)
            {
                throw new ArgumentNullException("parentElement");
            }
            XmlElement divisionsElement = XmlUtility.ParseGetRequiredElementByUniqueTagName(parentElement, XMLCONSTS_DIVISIONS_NODE_NAME);
            DivisionInfoCollection coll = new DivisionInfoCollection();

            foreach (XmlNode child in XmlUtility.ParseGetChildElements(divisionsElement))
            {
                try
                {
                    bool markedAsDefault = false;
                    coll.Add(DivisionInfo.Parse(child, out markedAsDefault), markedAsDefault);
                } catch (ArgumentException ae)
                {
                    throw new XmlParseException(SR.Exceptions.XmlDeserializationFailedDueToInnerException(
                        typeof(DivisionInfoCollection).Name, child.Name), ae);
                }
            }
            return coll;
        }

        /// <summary>
        /// GetElementsByTagName searches all descendants, not just direct children, so this is true
        /// only when exactly one Divisions element exists anywhere below parentElement; zero or two
        /// give false.
        /// </summary>
        public static bool XmlParseIsValidParentElement(XmlElement parentElement)
        {
            if (parentElement == null)
            {
                throw new ArgumentNullException("parentElement");
            }

            return (parentElement.GetElementsByTagName(XMLCONSTS_DIVISIONS_NODE_NAME).Count == 1);
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Gets the DivisionInfo at the specified index.  Should not be equivalent to the look up order.
        /// </summary>
        public DivisionInfo this[int index]
        {
            // Indexes follow insertion order; an out-of-range index reported by the base class is
            // re-raised as IndexOutOfRangeException with the same message.
            get
            {
                try
                {
                    return (DivisionInfo)BaseGet(index);
                }
                catch (ArgumentOutOfRangeException oore)
                {
                    throw new IndexOutOfRangeException(oore.Message);
                }
            }
        }

        /// <summary>
        /// Returns null when no division has this ien; the lookup ignores letter case.
        /// </summary>
        public DivisionInfo GetDivisionByIen(string ienKey)
        {
            return (DivisionInfo)BaseGet(ienKey);
        }

        public DivisionInfo DefaultDivisionInfo
        {
            get { return _defaultDivisionInfo; }
        }

        #endregion
    }
}
