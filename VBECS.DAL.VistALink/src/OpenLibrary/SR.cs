/*
 * Serves localized exception message text for the library: the nested Exceptions class owns one
 * ResourceManager, and each of its static methods looks up the resource entry whose key is that
 * method's own name, then hands the text and its arguments to GetFormatString. Formatting failures
 * do not surface as exceptions from these methods; they yield the fixed
 * StringRetrievalFailureMessage instead. Neither class can be instantiated, so every call goes
 * through the static members.
 */
using System.Reflection;
using System.Resources;

namespace renrelio.vbecs.DAL.VistALink.OpenLibrary
{
    /// <summary>
    /// This is a localizable resource strings accessor class
    /// </summary>
    internal sealed class SR
    {
        #region Constructors

        /// <summary>
        /// Private so that SR is used only through its static members and nested class; nothing
        /// creates an instance.
        /// </summary>
        private SR() { }

        #endregion

        #region Methods

        #region Private methods

        /// <summary>
        /// Creates new instance of ResourceManager object
        /// </summary>
        /// <param name="resourceFileNameRoot">
        /// This is a root of the resource file name relative to nested namespace
        /// </param>
        /// <returns>New instance of ResourceManager object</returns>
        private static ResourceManager CreateResourceManagerInstance(string resourceFileNameRoot)
        {
            // The base name is the fixed namespace path followed by the given root, so with the
            // root "Exceptions" the manager reads the embedded resources named with that path plus
            // ".Exceptions" from this assembly; if no embedded resource carries that name, the
            // failure appears at the first GetString call, not at construction.
            return new ResourceManager(
                $"veldania.med.vbecs.DAL.VistALink.OpenLibrary.{resourceFileNameRoot}",
                Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Formats a string loaded from the resources.
        /// </summary>
        /// <param name="rawString">A raw string loaded from resources</param>
        /// <param name="args">Arguments for compound format string <seealso cref="string.Format(string,object[])"/>.</param>
        /// <returns>Resolved string value.</returns>
        private static string GetFormatString(string rawString, params object[] args)
        {
            // Only the formatting is guarded: the resource lookup runs in the caller's argument
            // expression before this method starts, so an exception thrown by GetString is not
            // caught here.
            try
            {
                // Placeholders {0}, {1} and so on in the loaded text are filled from args in
                // order, and a null element in args formats as an empty string; with two args,
                // text containing {2} throws FormatException, and a missing resource key gives a
                // null rawString, which throws ArgumentNullException.
                return string.Format(rawString, args);
            }
            catch
            {
                // Any formatting failure, including the two cases above, becomes the fixed
                // message, so callers that build an exception message from this method get a
                // string back instead of a second exception.
                return StringRetrievalFailureMessage;
            }
        }
        #endregion Private methods

        #endregion Methods

        /// <summary>
        /// This message will be used if we could not load a string
        /// for some reason.
        /// </summary>
        public const string StringRetrievalFailureMessage =
            "There was an error while retrieving string from application resources";

        /// <summary>
        /// This is a nested class that is used to access resource strings from
        /// the ResourceManager
        /// </summary>
        internal sealed class Exceptions
        {
            /// <summary>
            /// Private for the same reason as SR's constructor: Exceptions only holds static
            /// accessors.
            /// </summary>
            private Exceptions() { }

            #region Methods

            #region Public methods

            /// <summary>
            /// Each accessor below passes nameof of itself as the resource key, so the key is the
            /// method name exactly as spelled here; renaming a method without renaming its resource
            /// entry makes GetString return null, which GetFormatString turns into the fixed
            /// failure message.
            /// </summary>
            public static string SecSetupAndInroInvalidResponseStatus(object arg0)
                => GetFormatString(_resourceManager.GetString(nameof(SecSetupAndInroInvalidResponseStatus)),
                                                                   arg0);

            public static string VlSimpleResponseMsgWrongResponseStatus(object arg0)
                => GetFormatString(_resourceManager.GetString(nameof(VlSimpleResponseMsgWrongResponseStatus)),
                                                                   arg0);

            public static string XmlParseCDataNotFoundWhereExpected(object arg0)
                => GetFormatString(_resourceManager.GetString(nameof(XmlParseCDataNotFoundWhereExpected)),
                                                                   arg0);

            /// <summary>
            /// Accessors without parameters pass an empty args array, so their resource text must
            /// contain no placeholders; a {0} in it would make string.Format throw and the fixed
            /// failure message would be returned.
            /// </summary>
            public static string VistAObfuscatorStringToDeobufscateIsTooShort()
                => GetFormatString(_resourceManager.GetString(nameof(VistAObfuscatorStringToDeobufscateIsTooShort)));

            /// <summary>
            /// The number of arguments an accessor takes must reach the highest placeholder index
            /// in its resource text plus one; extra arguments are ignored by string.Format, while
            /// too few cause the fixed failure message.
            /// </summary>
            public static string VistALinkCloseSocketRequestMsgIncorrectHandlerMode(object arg0, object arg1)
                => GetFormatString(_resourceManager.GetString(nameof(VistALinkCloseSocketRequestMsgIncorrectHandlerMode)),
                                                                   arg0, arg1);

            public static string PartialSuccessInvalidResponseStatus(object arg0)
                => GetFormatString(_resourceManager.GetString(nameof(PartialSuccessInvalidResponseStatus)),
                                                                   arg0);

            public static string RpcParameterCollectionDuplicateParameterPosition(object arg0)
                => GetFormatString(_resourceManager.GetString(nameof(RpcParameterCollectionDuplicateParameterPosition)),
                                                                   arg0);

            public static string VistAObfuscatorStringToDeobufscateIsInvalid()
                => GetFormatString(_resourceManager.GetString(nameof(VistAObfuscatorStringToDeobufscateIsInvalid)));

            public static string MalformedVistALinkMessageXmlString()
                => GetFormatString(_resourceManager.GetString(nameof(MalformedVistALinkMessageXmlString)));

            public static string VistASecurityCodeInputStringIsTooShort(object arg0, object arg1)
                => GetFormatString(_resourceManager.GetString(nameof(VistASecurityCodeInputStringIsTooShort)),
                                                                   arg0, arg1);

            public static string XmlParseMoreThanOneElementWasFound(object arg0, object arg1)
                => GetFormatString(_resourceManager.GetString(nameof(XmlParseMoreThanOneElementWasFound)),
                                                                   arg0, arg1);

            public static string DivisionListAtLeastTwoEntriesRequired()
                => GetFormatString(_resourceManager.GetString(nameof(DivisionListAtLeastTwoEntriesRequired)));

            public static string VistASecurityCodeSuppliedSecurityStringWasInvalid(object arg0)
                => GetFormatString(_resourceManager.GetString(nameof(VistASecurityCodeSuppliedSecurityStringWasInvalid)),
                                                                   arg0);

            /// <summary>
            /// Takes three arguments, so the text may use {0} through {2}; a {3} in it would fall
            /// back to the fixed message.
            /// </summary>
            public static string InvalidRpcParameterPosition(object arg0, object arg1, object arg2)
                => GetFormatString(_resourceManager.GetString(nameof(InvalidRpcParameterPosition)),
                                                                   arg0, arg1, arg2);

            public static string SecDivisionRequestMessageInvalidIEN(object arg0)
                => GetFormatString(_resourceManager.GetString(nameof(SecDivisionRequestMessageInvalidIEN)),
                                                                   arg0);

            /// <summary>
            /// VistALinkFaultException passes the fault's ErrorMessage as arg0 and the whole
            /// FaultInfo's ToString result as arg1; a null ErrorMessage formats as an empty string.
            /// </summary>
            public static string FaultExceptionFaultMessageReceived(object arg0, object arg1)
                => GetFormatString(_resourceManager.GetString(nameof(FaultExceptionFaultMessageReceived)),
                                                                   arg0, arg1);

            public static string ServerConnectionInfoCollectionDuplicateHandle(object arg0, object arg1)
                => GetFormatString(_resourceManager.GetString(nameof(ServerConnectionInfoCollectionDuplicateHandle)),
                                                                   arg0, arg1);

            /// <summary>
            /// Timeout returns this when its digits-only pattern rejects the string, for example
            /// "12s" or "-5".
            /// </summary>
            public static string TimeoutInputStringIsNotNumeric()
                => GetFormatString(_resourceManager.GetString(nameof(TimeoutInputStringIsNotNumeric)));

            public static string MaxNumberOfRpcParametersReached(object arg0)
                => GetFormatString(_resourceManager.GetString(nameof(MaxNumberOfRpcParametersReached)),
                                                                   arg0);

            /// <summary>
            /// RpcRequest passes its own type name as arg0 and the name of the XML node that
            /// failed, RpcContext, as arg1, and wraps the result in an XmlParseException with the
            /// original ArgumentException inside.
            /// </summary>
            public static string XmlDeserializationFailedDueToInnerException(object arg0, object arg1)
                => GetFormatString(_resourceManager.GetString(nameof(XmlDeserializationFailedDueToInnerException)),
                                                                   arg0, arg1);

            /// <summary>
            /// VersionNumber passes the rejected input string unchanged; braces in that string are
            /// a plain argument, not part of the format text, so they cannot break formatting.
            /// </summary>
            public static string VersionNumberIncorrectInputStringFormat(object arg0)
                => GetFormatString(_resourceManager.GetString(nameof(VersionNumberIncorrectInputStringFormat)),
                                                                   arg0);

            public static string XmlMessageParseCausedExceptionInConstructor(object arg0, object arg1)
                => GetFormatString(_resourceManager.GetString(nameof(XmlMessageParseCausedExceptionInConstructor)),
                                                                   arg0, arg1);

            public static string SecLogonSuccessRespMsgInvalidStatus(object arg0)
                => GetFormatString(_resourceManager.GetString(nameof(SecLogonSuccessRespMsgInvalidStatus)),
                                                                   arg0);

            public static string VistALinkMessageXmlDocumentElementNotFound(object arg0)
                => GetFormatString(_resourceManager.GetString(nameof(VistALinkMessageXmlDocumentElementNotFound)),
                                                                   arg0);

            public static string ParameterCannotBeBlankOrSpacesOnly(object arg0)
                => GetFormatString(_resourceManager.GetString(nameof(ParameterCannotBeBlankOrSpacesOnly)),
                                                                   arg0);

            /// <summary>
            /// VersionNumber.CompareTo passes its own runtime type name, not the type of the object
            /// it was given.
            /// </summary>
            public static string VersionNumberObjectToCompareIsOfWrongType(object arg0)
                => GetFormatString(_resourceManager.GetString(nameof(VersionNumberObjectToCompareIsOfWrongType)),
                                                                   arg0);

            /// <summary>
            /// ServerConnectionInfo calls this with MinPort and MaxPort, so arg0 is 1 and arg1 is
            /// 65534 whatever port was rejected.
            /// </summary>
            public static string ServerConnectionInfoPortNumberIsOutOfRange(object arg0, object arg1)
                => GetFormatString(_resourceManager.GetString(nameof(ServerConnectionInfoPortNumberIsOutOfRange)),
                                                                   arg0, arg1);

            public static string VistASecurityCodeDisallowedCharFoundInInputString(object arg0, object arg1)
                => GetFormatString(_resourceManager.GetString(nameof(VistASecurityCodeDisallowedCharFoundInInputString)),
                                                                   arg0, arg1);

            public static string VistALinkSecurityVersionMismatch(object arg0, object arg1)
                => GetFormatString(_resourceManager.GetString(nameof(VistALinkSecurityVersionMismatch)),
                                                                   arg0, arg1);

            public static string VistALinkMessageSourceXmlDocPreservesWhiteSpace()
                => GetFormatString(_resourceManager.GetString(nameof(VistALinkMessageSourceXmlDocPreservesWhiteSpace)));

            public static string SecurityLogonRequestUnableToParseAccessCodes(object arg0)
                => GetFormatString(_resourceManager.GetString(nameof(SecurityLogonRequestUnableToParseAccessCodes)),
                                                                   arg0);

            /// <summary>
            /// Used both for a null string passed to Timeout.ParseStringInSeconds and for a null
            /// string reaching its natural-number check.
            /// </summary>
            public static string TimeoutInputStringIsNull()
                => GetFormatString(_resourceManager.GetString(nameof(TimeoutInputStringIsNull)));

            public static string RpcParametersCollectionInconsistencyFound(object arg0)
                => GetFormatString(_resourceManager.GetString(nameof(RpcParametersCollectionInconsistencyFound)),
                                                                   arg0);

            public static string InvalidNumberOfAttempts(object arg0)
                => GetFormatString(_resourceManager.GetString(nameof(InvalidNumberOfAttempts)),
                                                                   arg0);

            public static string DuplicateIndexKeyDuringRpcArrayParameterDeserialization(object arg0)
                => GetFormatString(_resourceManager.GetString(nameof(DuplicateIndexKeyDuringRpcArrayParameterDeserialization)),
                                                                   arg0);

            /// <summary>
            /// Timeout passes the message produced by its own validation as the single argument, so
            /// the result nests one localized message inside another; in the Timeout constructor
            /// that inner message comes from TimeoutInputValueIsNotPositiveInteger.
            /// </summary>
            public static string TimeoutSuppliedValueIsInvalid(object arg0)
                => GetFormatString(_resourceManager.GetString(nameof(TimeoutSuppliedValueIsInvalid)),
                                                                   arg0);

            public static string ServerConnectionInfoBlankIpString(object arg0)
                => GetFormatString(_resourceManager.GetString(nameof(ServerConnectionInfoBlankIpString)),
                                                                   arg0);

            public static string RpcParameterNullValuesAreNotAllowed(object arg0)
                => GetFormatString(_resourceManager.GetString(nameof(RpcParameterNullValuesAreNotAllowed)),
                                                                   arg0);

            /// <summary>
            /// Takes four arguments, so the text may use {0} through {3}.
            /// </summary>
            public static string XmlParseCheckAttributeValueMismatch(object arg0, object arg1, object arg2, object arg3)
                => GetFormatString(_resourceManager.GetString(nameof(XmlParseCheckAttributeValueMismatch)),
                                                                   arg0, arg1, arg2, arg3);

            public static string FaultExceptionCorruptedFaultMessageReceived()
                => GetFormatString(_resourceManager.GetString(nameof(FaultExceptionCorruptedFaultMessageReceived)));

            public static string UnknownRpcParameterXmlFound(object arg0, object arg1)
                => GetFormatString(_resourceManager.GetString(nameof(UnknownRpcParameterXmlFound)),
                                                                   arg0, arg1);

            public static string VistASecurityCodeCannotBeConstructedFromNullObject()
                => GetFormatString(_resourceManager.GetString(nameof(VistASecurityCodeCannotBeConstructedFromNullObject)));

            public static string UnableToFindXSDSchemaInResources(object arg0)
                => GetFormatString(_resourceManager.GetString(nameof(UnableToFindXSDSchemaInResources)),
                                                                   arg0);

            public static string XmlParseRequiredElementNotFound(object arg0)
                => GetFormatString(_resourceManager.GetString(nameof(XmlParseRequiredElementNotFound)),
                                                                   arg0);

            public static string SecSimpleResponseMessageWrongResponseStatus(object arg0, object arg1)
                => GetFormatString(_resourceManager.GetString(nameof(SecSimpleResponseMessageWrongResponseStatus)),
                                                                   arg0, arg1);

            /// <summary>
            /// Chosen by VistALinkFaultException in place of FaultExceptionFaultMessageReceived
            /// when it receives a null FaultInfo.
            /// </summary>
            public static string FaultExceptionNoFaultInfoAvailable()
                => GetFormatString(_resourceManager.GetString(nameof(FaultExceptionNoFaultInfoAvailable)));

            public static string RpcHandlerVersionMismatch(object arg0, object arg1)
                => GetFormatString(_resourceManager.GetString(nameof(RpcHandlerVersionMismatch)),
                                                                   arg0, arg1);

            public static string XmlParseRequiredAttributeMissing(object arg0, object arg1)
                => GetFormatString(_resourceManager.GetString(nameof(XmlParseRequiredAttributeMissing)),
                                                                   arg0, arg1);

            public static string VistAMFormatterDisallowedCharEncountered(object arg0, object arg1)
                => GetFormatString(_resourceManager.GetString(nameof(VistAMFormatterDisallowedCharEncountered)),
                                                                   arg0, arg1);

            /// <summary>
            /// Timeout passes Int32.MaxValue here, so arg0 is 2147483647, used when the seconds
            /// string is all digits but too large for an int.
            /// </summary>
            public static string TimeoutValueInInputStringIsTooLarge(object arg0)
                => GetFormatString(_resourceManager.GetString(nameof(TimeoutValueInInputStringIsTooLarge)),
                                                                   arg0);

            public static string UnableToLoadXSDSchema()
                => GetFormatString(_resourceManager.GetString(nameof(UnableToLoadXSDSchema)));

            public static string VlMessageFormatIncorrectDocumentElement(object arg0, object arg1)
                => GetFormatString(_resourceManager.GetString(nameof(VlMessageFormatIncorrectDocumentElement)),
                                                                   arg0, arg1);

            public static string VistAObfuscatorInvalidCharacterInStringToObfuscate(object arg0)
                => GetFormatString(_resourceManager.GetString(nameof(VistAObfuscatorInvalidCharacterInStringToObfuscate)),
                                                                   arg0);

            public static string DivisionInfoCollectionDuplicateIEN(object arg0)
                => GetFormatString(_resourceManager.GetString(nameof(DivisionInfoCollectionDuplicateIEN)),
                                                                   arg0);

            public static string VistALinkMessageXmlCannotBeXsdValidated(object arg0)
                => GetFormatString(_resourceManager.GetString(nameof(VistALinkMessageXmlCannotBeXsdValidated)),
                                                                   arg0);

            public static string SecGetUserDemoResponseMsg3ChildNodesAreRequired(object arg0, object arg1, object arg2)
                => GetFormatString(_resourceManager.GetString(nameof(SecGetUserDemoResponseMsg3ChildNodesAreRequired)),
                                                                   arg0, arg1, arg2);

            /// <summary>
            /// Timeout returns this for any millisecond value of zero or below, including a seconds
            /// string of "0".
            /// </summary>
            public static string TimeoutInputValueIsNotPositiveInteger()
                => GetFormatString(_resourceManager.GetString(nameof(TimeoutInputValueIsNotPositiveInteger)));

            public static string SecurityResponseFailureMsgInvalidResponseStatus(object arg0)
                => GetFormatString(_resourceManager.GetString(nameof(SecurityResponseFailureMsgInvalidResponseStatus)),
                                                                   arg0);

            public static string InvalidResponseStatusFoundDuringDeserialization(object arg0, object arg1, object arg2)
                => GetFormatString(_resourceManager.GetString(nameof(InvalidResponseStatusFoundDuringDeserialization)),
                                                                   arg0, arg1, arg2);

            public static string StringEnumValueNotFound(object arg0, object arg1)
                => GetFormatString(_resourceManager.GetString(nameof(StringEnumValueNotFound)),
                                                                   arg0, arg1);

            /// <summary>
            /// Timeout computes arg0 as Int32.MaxValue divided by 1000 and converted with
            /// Convert.ToInt32, which rounds 2147483.647 to 2147484.
            /// </summary>
            public static string TimeoutInputStringSecondsValueIsTooLarge(object arg0)
                => GetFormatString(_resourceManager.GetString(nameof(TimeoutInputStringSecondsValueIsTooLarge)),
                                                                   arg0);

            public static string FaultMessageFaultStringCannotBeEmpty()
                => GetFormatString(_resourceManager.GetString(nameof(FaultMessageFaultStringCannotBeEmpty)));

            public static string ServerConnectionInfoCollectionNullHandle(object arg0)
                => GetFormatString(_resourceManager.GetString(nameof(ServerConnectionInfoCollectionNullHandle)),
                                                                   arg0);

            public static string VistaALinkProtocolVersionMismatch(object arg0, object arg1)
                => GetFormatString(_resourceManager.GetString(nameof(VistaALinkProtocolVersionMismatch)),
                                                                   arg0, arg1);
            #endregion Public methods

            #endregion Methods
    

            #region Properties
            /// <summary>
            /// Initialized once, when the Exceptions class is first used and before any accessor
            /// runs; nameof(Exceptions) yields the root "Exceptions", and this single shared
            /// manager caches loaded resource sets, so every accessor reads from the same resource
            /// file.
            /// </summary>
            private static readonly ResourceManager _resourceManager = CreateResourceManagerInstance(nameof(Exceptions));
        
            #endregion Properties
        }
    }

}
