/*
 * Turns WWW-Authenticate header text into a WwwAuthenticateHeaderData by walking it one character
 * at a time through a small state machine. The leading scheme token creates the one challenge the
 * parser adds, a BearerChallenge when the token matches "Bearer" in any case. Later name=value
 * pairs, quoted or not, are stored on that challenge. A character the current state does not
 * accept aborts with a FormatException naming the expected element and its position. A separate
 * quick check tells whether a header looks like a Bearer error response without parsing it.
 */
using System;
using System.Linq;

namespace Intuit.Spc.Authorization.Internal
{
    internal static class WwwAuthenticateHeaderParser
    {
        /// <summary>
        /// Parser states, each naming what the next character is expected to continue or start.
        /// </summary>
        private enum ParsingMode
        {
            ExpectingSchemeStart,
            ExpectingSchemeEnd,
            ExpectingAttributeNameStart,
            ExpectingAttributeNameEnd,
            ExpectingAttributeValueStart,
            ExpectingAttributeQuotedValueEnd,
            ExpectingAttributeUnquotedValueEnd
        };

        /// <summary>
        /// A cheap text test, not a parse. The header must begin with Bearer realm= and a double
        /// quote, ignoring case, and must contain error= anywhere, so a Bearer header without a
        /// leading realm returns false.
        /// </summary>
        public static bool IsHeaderLikelyToBeBearerTokenWwwAuthenticateFormatted(String header)
        {
            if (String.IsNullOrEmpty(header))
            {
                return false;
            }

            if (header.StartsWith("Bearer realm=\"", StringComparison.OrdinalIgnoreCase) &&
                header.IndexOf("error=", StringComparison.OrdinalIgnoreCase) != -1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Parses "Scheme a=b, c=\"d e\"" into challenges and throws FormatException on characters
        /// the current state does not accept. A header that ends in a scheme or an unquoted value
        /// keeps it, as if a delimiter followed.
        /// </summary>
        public static WwwAuthenticateHeaderData Parse(String header)
        {
            // Notes: RFC: http://tools.ietf.org/html/rfc2617
            //        Wikipedia: http://en.wikipedia.org/wiki/WWW-Authenticate
            //        Core features: "Schema SubSchema A=B, C="D E""

            if (String.IsNullOrEmpty(header))
            {
                // Null and empty headers are rejected here, since the loop would otherwise return
                // an empty result.
                throw new FormatException("Unexpected WWW-Authenticate header format: '" + header + "'");
            }

            WwwAuthenticateHeaderData wwwAuthenticateHeaderData = new WwwAuthenticateHeaderData();

            // Stays null until the scheme ends. Attribute states are only reachable after that
            // transition, so it is set whenever an attribute is stored.
            WwwAuthenticateChallenge currentChallenge = null;
            ParsingMode parsingMode = ParsingMode.ExpectingSchemeStart;
            // Collects the characters of the scheme, name or value currently being read, and is
            // cleared when that element is stored.
            String currentToken = "";
            String currentAttributeName = "";
            String currentAttributeValue = "";
            for (int i = 0; i < header.Length; i++)
            {
                Char c = header[i];
                switch (parsingMode)
                {
                    // Only the first character is read in this state, and no state returns here. A
                    // header therefore has one leading scheme and fails at position 1 if it starts
                    // with whitespace or a quote.
                    case ParsingMode.ExpectingSchemeStart:
                        {
                            if (!IsValidSchemeCharacter(c))
                            {
                                ThrowFormatException(parsingMode, c, i, header);
                            }
                            else
                            {
                                currentToken += c;
                                parsingMode = ParsingMode.ExpectingSchemeEnd;
                            }
                            break;
                        }
                    case ParsingMode.ExpectingSchemeEnd:
                        {
                            if (Char.IsWhiteSpace(c))
                            {
                                // Whitespace ends the scheme; the challenge is created and added
                                // at once, so it exists before any attribute is read.
                                if (String.Compare(currentToken, BearerChallenge.SchemeName, StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    currentChallenge = new BearerChallenge();
                                }
                                else
                                {
                                    currentChallenge = new WwwAuthenticateChallenge(currentToken);
                                }

                                wwwAuthenticateHeaderData.Challenges.Add(currentChallenge);

                                currentToken = "";
                                parsingMode = ParsingMode.ExpectingAttributeNameStart;
                            }
                            else if (IsValidSchemeCharacter(c))
                            {
                                currentToken += c;
                            }
                            else
                            {
                                ThrowFormatException(parsingMode, c, i, header);
                            }
                            break;
                        }
                    case ParsingMode.ExpectingAttributeNameStart:
                        {
                            // Whitespace and commas between pairs are skipped, so "a=1, b=2" and
                            // "a=1 ,b=2" both start the name b cleanly.
                            if (Char.IsWhiteSpace(c) || c == ',')
                            {
                                // Ignore whitespace and commas while here
                            }
                            else if (!IsValidAttributeNameCharacter(c))
                            {
                                ThrowFormatException(parsingMode, c, i, header);
                            }
                            else
                            {
                                currentToken += c;
                                parsingMode = ParsingMode.ExpectingAttributeNameEnd;
                            }
                            break;
                        }
                    case ParsingMode.ExpectingAttributeNameEnd:
                        {
                            if (c == '=')
                            {
                                // The name is kept as read, and currentToken starts empty for the
                                // value.
                                currentAttributeName = currentToken;
                                currentToken = "";
                                parsingMode = ParsingMode.ExpectingAttributeValueStart;
                            }
                            else if (!IsValidAttributeNameCharacter(c))
                            {
                                ThrowFormatException(parsingMode, c, i, header);
                            }
                            else
                            {
                                currentToken += c;
                            }
                            break;
                        }
                    case ParsingMode.ExpectingAttributeValueStart:
                        {
                            // A quote switches to quoted mode; any other non-whitespace character
                            // begins an unquoted value.
                            if (c == '"')
                            {
                                parsingMode = ParsingMode.ExpectingAttributeQuotedValueEnd;
                            }
                            else if (!Char.IsWhiteSpace(c))
                            {
                                // Save current char
                                currentToken += c;

                                // Begin collecting the unquoted value, where end is indicated by next non-quoted comma or whitespace
                                parsingMode = ParsingMode.ExpectingAttributeUnquotedValueEnd;
                            }
                            else
                            {
                                // Whitespace before the value is kept in currentToken. For
                                // example, both a= "x" and a= x store " x" with its leading space.
                                currentToken += c;
                            }
                            break;
                        }
                    case ParsingMode.ExpectingAttributeQuotedValueEnd:
                        {
                            // The next quote always closes the value, with no escape handling, so
                            // a backslash before a quote is kept and the quote still ends the
                            // value. Commas and spaces before it belong to the value, as in c="d
                            // e".
                            if (c == '"')
                            {
                                currentAttributeValue = currentToken;
                                currentToken = "";
                                // StringDictionary.Add throws ArgumentException when the name is
                                // already present, ignoring case, so a repeated attribute makes
                                // Parse fail with that exception rather than a FormatException.
                                currentChallenge.AttributeNameValuePairs.Add(currentAttributeName, currentAttributeValue);
                                parsingMode = ParsingMode.ExpectingAttributeNameStart;
                            }
                            else
                            {
                                // Everything up to the closing quote is kept.
                                currentToken += c;
                            }
                            break;
                        }
                    case ParsingMode.ExpectingAttributeUnquotedValueEnd:
                        {
                            // An unquoted value ends at whitespace or a comma; one that runs to
                            // the end of the header is stored after the loop.
                            if (Char.IsWhiteSpace(c) || c == ',')
                            {
                                // End of the attribute -- add the one we're currently collecting to the collection
                                // and restart normally looking for name attributes
                                currentAttributeValue = currentToken;
                                currentToken = "";
                                currentChallenge.AttributeNameValuePairs.Add(currentAttributeName, currentAttributeValue);
                                parsingMode = ParsingMode.ExpectingAttributeNameStart;
                            }
                            else
                            {
                                currentToken += c;
                            }
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }

            // Finishes elements the loop could not close. A header that is only a scheme, such as
            // "Negotiate", still yields its challenge, and a trailing unquoted value is stored. In
            // other end states only what was already stored remains, so a name without '=' or an
            // unclosed quoted value is dropped with no exception.
            if (parsingMode == ParsingMode.ExpectingSchemeEnd)
            {
                // Same Bearer-or-generic choice as when whitespace ends the scheme.
                wwwAuthenticateHeaderData.Challenges.Add(String.Compare(currentToken, BearerChallenge.SchemeName, StringComparison.OrdinalIgnoreCase) == 0 ? new BearerChallenge() : new WwwAuthenticateChallenge(currentToken));
            }
            else if (parsingMode == ParsingMode.ExpectingAttributeUnquotedValueEnd)
            {
                // A repeated name throws ArgumentException here as well.
                currentChallenge.AttributeNameValuePairs.Add(currentAttributeName, currentToken);
            }

            return wwwAuthenticateHeaderData;
        }

        /// <summary>
        /// Accepts every character except whitespace and a double quote, so a comma directly after
        /// a scheme name becomes part of it.
        /// </summary>
        private static bool IsValidSchemeCharacter(Char character)
        {
            if (Char.IsWhiteSpace(character))
            {
                return false;
            }
            if (character == '"')
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks the allowed punctuation list first, then the forbidden separators. Anything in
        /// neither list, including letters, digits, whitespace and control characters, counts as
        /// valid. Inside a name a space is therefore kept, so "a b=c" stores the name "a b", while
        /// a space before a name is skipped by the name-start state.
        /// </summary>
        private static bool IsValidAttributeNameCharacter(Char character)
        {
            // Valid characters from http://greenbytes.de/tech/webdav/rfc2617.html
            String validAttributeNameCharacters = "!#$%&'*+-.^_`|~";

            if (validAttributeNameCharacters.Contains(character))
            {
                return true;
            }

            // Invalid characters from http://www.w3.org/Protocols/HTTP/1.0/draft-ietf-http-authentication-02.html#BNF
            String inValidAttributeNameCharacters = "()<>@,;:\\\"/[]?={}";

            if (inValidAttributeNameCharacters.Contains(character))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Never returns normally, so the break after each call is not reached.
        /// </summary>
        private static void ThrowFormatException(ParsingMode parsingMode, Char foundCharacter, int characterIndex, String header)
        {
            String expectedParsingModeDescription = "";
            switch (parsingMode)
            {
                case ParsingMode.ExpectingSchemeStart:
                    {
                        expectedParsingModeDescription = "scheme start";
                        break;
                    }
                case ParsingMode.ExpectingSchemeEnd:
                    {
                        expectedParsingModeDescription = "scheme end";
                        break;
                    }
                case ParsingMode.ExpectingAttributeNameStart:
                    {
                        expectedParsingModeDescription = "attribute name start";
                        break;
                    }
                case ParsingMode.ExpectingAttributeNameEnd:
                    {
                        expectedParsingModeDescription = "attribute name end";
                        break;
                    }
                case ParsingMode.ExpectingAttributeValueStart:
                    {
                        expectedParsingModeDescription = "attribute value start";
                        break;
                    }
                case ParsingMode.ExpectingAttributeQuotedValueEnd:
                    {
                        expectedParsingModeDescription = "attribute quoted value end";
                        break;
                    }
                case ParsingMode.ExpectingAttributeUnquotedValueEnd:
                    {
                        expectedParsingModeDescription = "attribute unquoted value end";
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

            // The position is one-based, so a bad first character reports position 1.
            throw new FormatException(String.Format("Unexpected WWW-Authenticate header format. Expecting {0} but found character: '{1}' at position {2}. Header text: '{3}'", expectedParsingModeDescription, foundCharacter, characterIndex + 1, header));
        }
    }
}
