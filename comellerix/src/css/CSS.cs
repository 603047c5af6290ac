/*
 * Parses CSS text into a list of at-rules and a list of rules, and can write them back out. The
 * constructor alternates two modes of advanceString. Whitespace mode skips blanks and comments to
 * the next statement. Block mode finds where that statement ends, at a ';' or at the '}' closing
 * its outer block, ignoring quoted text, comments and escapes. An '@' prefix picks the at-rule
 * class. getURL uses token mode to read url(...) values.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Text;

using log4net;

using com.ellerix.engine;
using com.ellerix.feeds;

namespace com.ellerix.css {
  public class CSS {    
    
    private static ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    
    private List<AtRule> atRules;
    private List<Rule> rules;
    
    /// <summary>
	  /// Create a CSS using data from a String.
	  /// </summary>
	  /// <param name="data">the raw CSS data to read, parse, and store</param>
    public CSS(string data) {
      this.atRules = new List<AtRule>();
		  this.rules = new List<Rule>();

      // Parse _the data_
		  int length = data.Length;
      int character = advanceString(data, 0, length, true);
      if (character == length) {
				return;
      }
      
      bool endReached = false;
      
      while ((character != length) && (!endReached)) {
					// Block mode: for 'a{b:c} x{}' this returns 6, just past the first '}'.
					int end = advanceString(data, character, length, false, false, false, false, false, false, true);
					// -1 means the text ran out before a closing ';' or '}'; that unfinished tail
					// is dropped and the statements already read are kept.
					if (end == -1) {
						return;
					}
					if (end == length) {
						endReached = true;
					}
					string command = data.Substring(character, end - character);
					// The trailing ';' is removed before dispatch, but AtUnknown below gets the
					// untrimmed slice.
					if (command.EndsWith(";")) {
						command = command.Substring(0, command.Length - 1);
					}
					
					try {
						if (command.StartsWith("@")) {
							if (command.StartsWith("@import")) {
								// Each Substring length drops the keyword, e.g. 7 for '@import',
								// so the argument text keeps any leading space.
								atRules.Add(new AtImport(command.Substring(7)));
							} else if (command.StartsWith("@page")) {
								atRules.Add(new AtPage(command.Substring(5)));
							} else if (command.StartsWith("@media")) {
								atRules.Add(new AtMedia(command.Substring(6)));
							} else if (command.StartsWith("@medium")) {
								atRules.Add(new AtMedium(command.Substring(7)));
							} else if (command.StartsWith("@charset")) {
								atRules.Add(new AtCharset(command.Substring(8)));
							} else {
								atRules.Add(new AtUnknown(data.Substring(character, end - character)));
							}
						} else {
							rules.Add(new Rule(command));
						}          
					} catch (System.Exception ex) {
						log.Warn(ex.Message, ex);
					}
					
					character = advanceString(data, end, length, true);
				}
    }
    
    public List<AtRule> getAtRules() {
		  return atRules;
		}

    public List<Rule> getRules() {
		  return rules;
    }
    
    public static int advanceString(string str, int startAt, int length, bool whitespace) {
			return advanceString(str, startAt, length, whitespace, false, false, false, false, false, false);
		}
    
    /// <summary>
    /// Returns the index where scanning stops. Block mode (endOfNextBlock) returns the index just
    /// past the ';' or '}' that ends the statement at brace depth 0, or -1 if the text runs out
    /// first. Otherwise it stops at the first character whose blankness differs from whitespace, at
    /// a quote in whitespace mode, at a comment start in token mode, or just past a flagged ',',
    /// ')', '{' or '}' outside quotes.
    /// </summary>
    public static int advanceString(string str, int startAt, int length, bool whitespace,
			bool breakOnComma, bool breakOnCloseParen, bool breakOnSemicolon, bool breakOnOpenBracket, bool breakOnClosingBracket, bool endOfNextBlock) {
      
      bool inComment = false;
      bool inDoubleQuote = false;
      bool inSingleQuote = false;
      char prev = '\0';
      int brackets = 0;
      
      if (endOfNextBlock) {
				breakOnSemicolon = true;
			}
      
      while (startAt < length) {
				if (startAt > 0) {
					prev = str[startAt - 1];
				}
      
      
        char c = str[startAt];
        if ((c == '*') && (startAt + 1 != length) && (str[startAt + 1] == '/')) {
					if (inComment) {
						inComment = false;
					}
          startAt++;
				} else if ((c == '/') && (startAt + 1 != length) && (str[startAt + 1] == '*')) {
					if ((!endOfNextBlock) && (!whitespace)) {
						break;
          }
					if (!inComment) {
						inComment = true;
					}
					startAt++;
				}	else if (!inComment) {
					// A quote after a backslash is literal. In whitespace mode an opening quote
					// stops the skip; otherwise it toggles quote state, and the other quote kind
					// inside it is plain text.
					if (c == '\"' && !inSingleQuote) {
						if (prev != '\\') {
							if (!inDoubleQuote) {
								if (whitespace) {
									break;
								} else {
									inDoubleQuote = true;
								}
							} else {
								inDoubleQuote = false;
							}
						}
					} else if (c == '\'' && !inDoubleQuote) {
						if (prev != '\\') {
							if (!inSingleQuote) {
								if (whitespace) {
									break;
								} else {
									inSingleQuote = true;
								}
							} else {
								inSingleQuote = false;
							}
						}
					} else if (endOfNextBlock && (inDoubleQuote || inSingleQuote)) {
						// Braces and semicolons inside quotes neither open, close nor end a block.
					} else {
						if (endOfNextBlock && c == '{') {
							brackets++;
						} else if (endOfNextBlock && c == '}') {
							brackets--;
							// Accepting -1 lets a stray '}' with no matching '{' end the statement
							// right after it.
							if ((brackets == 0) || (brackets == -1)) {
								return startAt +1;
							}
						} else {
							// Example: in 'a{b:c;d:e}' the ';' at depth 1 is passed over, and the
							// '}' at index 9 returns 10.
							if (endOfNextBlock && c == ';') {
								if ((brackets == 0) || (brackets == -1)) {
									return startAt +1;
								}
							}
							
							if ((! inDoubleQuote) && (!inSingleQuote) && (brackets == 0)) {
                bool doBreak = ((breakOnComma) && (c == ','));
                doBreak |= ((breakOnCloseParen) && (c == ')'));
                doBreak |= ((breakOnOpenBracket) && (c == '{'));
                doBreak |= ((breakOnClosingBracket) && (c == '}'));
								if (doBreak) {
                  startAt++;
                  break;
                }
								
								// A backslash before LF, CR, CRLF or form feed is a line
								// continuation: both are skipped, three characters for CRLF, and
								// continue bypasses the shared increment.
								if ((c == '\\') && (startAt + 1 != length)) {
								  if ((str[startAt + 1] == '\n') || (str[startAt + 1] == '\r') || (str[startAt + 1] == '\f')) {
										if ((str[startAt + 1] == '\r') && (startAt + 2 != length)) {
											if (str[startAt + 2] == '\n') {
												startAt++;
											}
										}
										startAt++;
										startAt++;
										continue;
									}
                }
                
								// Example: for '\41 x' the loop stops on '1' and the shared
								// increment lands on the space; for '\;' it takes the ';', so at
								// depth 0 an escaped ';' never ends a statement.
								if ((c == '\\') && (!whitespace)) {
									// Consumes up to six hex digits of an escape, or else the one
									// character it escapes, leaving startAt on the last one taken.
									for (int hexDigits=0; (hexDigits < 6) && (startAt + 1 < length); startAt++, hexDigits++) {
										if (!Uri.IsHexDigit(str[startAt + 1])) {
											if (hexDigits == 0) {
												startAt++;
											}
											break;
										}
									}
								} else {
									if ((! endOfNextBlock) && (char.IsWhiteSpace(c) != whitespace)) {
										break;
									}
								}
								
							}
						}
					}
				}
				
				startAt++;
      }
      
      if (startAt == length) {
				if (endOfNextBlock) {
					return -1;
				}
			}
      
			return(startAt);
		}

    /// <summary>
    /// Reads a token at character into url and returns the index after it. A token starting 'url('
    /// is extended token by token, dropping the blanks between, until it ends in ')'. url is then
    /// cut to the inner text without 'url(', ')' or a pair of double quotes. Other tokens stay as
    /// read.
    /// </summary>
    public static int getURL(string data, int length, int character, StringBuilder url) {
      int urlStyle = 0;
      
      // Look for URL
			while (true) {
				int end = character;
				character = advanceString(data, end, length, false, true, true, false, false, false, false);
				url.Append(data.Substring(end, character - end));
				
				if (((urlStyle == 0) && (url.ToString().StartsWith("url("))) || (urlStyle != 0)) {
					if (url.ToString().EndsWith(")")) {	
						// Example: 'url("a.png")' has length 12, idStart 5 and idEnd 7, so
						// Substring(5, 5) gives 'a.png'.
						int idStart = 4;
						int idEnd = idStart + 1;
						if (url.ToString().StartsWith("url(\"")) {
							idStart++;
							idEnd++;
						}
						if (url.ToString().EndsWith("\")")) {
							idEnd++;
						}
						string shortenedURL = url.ToString().Substring(idStart, url.Length - idEnd);						
						url.Length = 0;
						url.Append(shortenedURL);
						break;
					} else {
						// Example: 'url( a )' reads 'url(', then 'a', then ')', giving 'a'.
						// Reaching the end before ')' throws.
						urlStyle++;
						if (character == length) {
							throw new System.Exception("Expected URL");
            }
            
						character = advanceString(data, character, length, true);
					}
				} else if (urlStyle == 0) {
					break;
				}
      }
      return character;
    }
    
    /// <summary>
    /// All at-rules are written before all rules, so statements interleaved in the source come out
    /// regrouped.
    /// </summary>
    public string toCSS() {
			StringBuilder css = new StringBuilder();
			foreach (AtRule atRule in atRules) {
				css.Append(atRule.toCSS());
			}
			foreach (Rule rule in rules) {
				css.Append(rule.toCSS());
			}
			return(css.ToString());
		}
	}
}
