/*
 * Parses a single CSS declaration such as "name: value;" into a property name and a normalized
 * value string, and splits a block of declarations into a list of these objects. The static
 * initializeProperties walks the text one declaration at a time and hands each piece to the
 * constructor. If a declaration fails to parse, the error is logged and the declaration is dropped
 * instead of failing the whole block. If a name repeats, only its last declaration is kept. Rule
 * and AtPage call initializeProperties on the text after their opening brace.
 */
using System;
using System.Collections.Generic;
using System.Text;
using com.ellerix.engine;

namespace com.ellerix.css
{
    /// <summary>
    /// <para>Represents a CSS declaration.</para>
    /// <para>http://www.w3.org/TR/REC-CSS2/cascade.html#declaration</para>
    /// </summary>
    public class Property
    {
        /// <summary>
        /// Receives the messages of declarations that initializeProperties skips because their
        /// constructor threw.
        /// </summary>
        private static log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private string property;
        private string value;

        /// <summary>
        /// <para>Initialize a CSS declaration.</para>
        /// </summary>
        /// <param name="declaration">CSS Declaration.</param>
        public Property(string declaration)
        {
            int pos = 0;
            int length = declaration.Length;

            // Position property
            pos = CSS.advanceString(declaration, pos, length, true);

            if (pos == length)
            {
                throw new Exception("Expected CSS Declaration");
            }

            // Set when the scanned name token already contains the colon, so the separate colon
            // check below is skipped.
            bool colonInName = false;
            int curr = pos;
            int end = CSS.advanceString(declaration, curr, length, false, false, false, true, true, true, false);

            // Pseudo Class
            if (declaration[end - 1] == '{' || declaration[end - 1] == '}')
            {
                // A brace here means the text is a rule or block rather than a single declaration.
                throw new Exception("CSS Declaration Unexpected Bracket");
            }

            property = declaration.Substring(curr, end - curr);

            // When the token holds a colon, only the part before it is the name. End is then moved
            // back to just past that name, so scanning resumes at the colon.
            StringList nameParts = StringList.makeList(property, ':', false);

            if (nameParts.size() > 1)
            {
                property = nameParts.at(0);
                end = curr + property.Length;
                colonInName = true;
            }

            pos = CSS.advanceString(declaration, end, length, true);

            // Position value
            if (pos == length || property == "")
            {
                // Whitespace-only remainders and a leading colon, which leaves an empty name, both
                // end up here.
                throw new Exception("Expected CSS Property");
            }
            else if (!colonInName && declaration[pos] != ':')
            {
                throw new Exception("Expected CSS Colon");
            }

            // Steps over the colon, whether it was found in the name token or as its own
            // character.
            pos++;
            pos = CSS.advanceString(declaration, pos, length, true);

            // End of the CSS Declaration
            if (pos == length)
            {
                throw new Exception("Expected CSS Value");
            }

            StringBuilder sb = new StringBuilder();

            // Interpret the value of the CSS Declaration
            while (pos != length)
            {
                int tokenStart = pos;
                int tokenEnd = CSS.advanceString(declaration, tokenStart, length, false, false, false, true, true, true, false);

                pos = tokenEnd;

                if (declaration[tokenEnd - 1] == '{' || declaration[tokenEnd - 1] == '}')
                {
                    throw new Exception("CSSDeclarationUnexpectedBracket");
                }

                if (declaration[tokenEnd - 1] == ';')
                {
                    // Drops the terminating semicolon from the last token so that it is not stored
                    // in the value.
                    tokenEnd--;
                }

                if (sb.Length != 0 && (tokenEnd - tokenStart) != 0)
                {
                    sb.Append(' ');
                }

                sb.Append(declaration.Substring(tokenStart, tokenEnd - tokenStart));

                pos = CSS.advanceString(declaration, pos, length, true);
            }

            value = sb.ToString();
        }

        /// <summary>
        /// Parse the given CSS into Properties that make up CSS Declarations.
        /// </summary>
        /// <param name="declarations">Valid CSS Declarations.</param>
        /// <returns>List of Properties.</returns>
        public static List<Property> initializeProperties(string declarations)
        {
            // Position
            int pos = 0;

            // Total size of css
            int length = declarations.Length;

            // Tracks names already seen, in any case, so a later declaration of the same name
            // replaces the earlier one.
            SortedDictionary<string, Property> ruleSet = new SortedDictionary<string, Property>(StringComparer.OrdinalIgnoreCase);
            List<Property> set = new List<Property>();

            // Whitespace
            pos = CSS.advanceString(declarations, 0, length, true);

            while (pos != length)
            {
                // A result of -1 means no terminator was found, so the rest of the text is taken
                // as the last declaration.
                int declarationEnd = CSS.advanceString(declarations, pos, length, false, false, false, true, false, false, true);

                if (declarationEnd == -1)
                {
                    declarationEnd = length;
                }

                string cssDecl = declarations.Substring(pos, declarationEnd - pos);

                // The block's closing brace can arrive attached to the last declaration; it is cut
                // off here before parsing.
                if (cssDecl.EndsWith("}"))
                {
                    cssDecl = cssDecl.Substring(0, cssDecl.Length - 1).Trim();
                }

                if (cssDecl.Length == 0)
                {
                    // An empty piece ends the loop, so any declarations after it are not read.
                    break;
                }
                
                try
                {
                    Property p = new Property(cssDecl);
                    string name = p.getProperty();

                    // The earlier declaration is taken out of both collections. The new one is
                    // then appended, so a replaced property moves to the end of the list. For
                    // example, "color: red; margin: 0; COLOR: blue" yields margin, then COLOR.
                    if (ruleSet.ContainsKey(name))
                    {
                        set.Remove(ruleSet[name]);
                        ruleSet.Remove(name);
                    }

                    ruleSet.Add(name, p);
                    set.Add(p);
                }
                catch (Exception e)
                {
                    log.Error(e.Message, e);
                }

                // Stops once the closing brace of the block has been consumed at the very end of
                // the text.
                if (declarationEnd == length && declarations[declarationEnd - 1] == '}')
                {
                    break;
                }

                // Whitespace
                pos = CSS.advanceString(declarations, declarationEnd, length, true);
            }

            return set;
        }

        /// <summary>
        /// Get the CSS Property.
        /// </summary>
        /// <returns>CSS Property.</returns>
        /// <seealso href="http://www.w3.org/TR/REC-CSS2/propidx.html">List of all CSS Properties</seealso>
        public string getProperty()
        {
            return this.property;
        }

        /// <summary>
        /// Get the CSS Value.
        /// </summary>
        /// <returns>CSS Value.</returns>
        public string getValue()
        {
            return this.value;
        }

        /// <summary>
        /// Set the CSS Value.
        /// </summary>
        /// <param name="value">CSS Value.</param>
        public void setValue(string value)
        {
            this.value = value;
        }

        /// <summary>
        /// Get the entire CSS declaration.
        /// </summary>
        public string getDeclaration()
        {
            // Always rebuilt as "name: value;" with one space, whatever spacing the source text
            // had.
            return this.property + ": " + this.value + ";";
        }

        public string toCSS()
        {
            return getDeclaration();
        }

        public override string ToString()
        {
            return getDeclaration();
        }
    }
}
