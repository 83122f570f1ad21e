/*
 * Splits one statement into string tokens, then rewrites unary minus so later stages see signed
 * operands. SplitExpression drops comment lines and splits the rest with a regex built from the
 * operator groups chosen by the ExpressionType flags. The constructor uppercases known keywords
 * and merges a minus into the operand after '(' or ':='. Where a minus stands before a
 * parenthesized group after ':=', it removes that minus and records the position. A second pass
 * then pushes the negation into the group by flipping the signs of its terms up to the group's own
 * ')'. The token list stays public and mutable, so callers can rewrite tokens in place.
 */
using Ralsanix.Validator.Operators;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Ralsanix.Validator
{
    /// <summary>
    /// Immutable holder for one token string; the value is fixed in the constructor.
    /// </summary>
    public class Token
    {
        public Token(string szValue)
        {
            Value = szValue;
        }

        public string Value { get; }
    }

    public class Tokenizer
    {
        /// <summary>
        /// Flags selecting which operator groups the split regex recognizes.
        /// </summary>
        public ExpressionType m_exType;

        //Expression String
        public string m_szExpression;

        ///<summary>
        /// <para> m_strarrTokens:Parser string </para>
        ///</summary>
        public List<string> m_strarrTokens;

        //Regular Expressions
        public Regex m_RegEx;

        /// <summary>
        /// Defaults to all four operator groups, combined as flags, so the split recognizes
        /// assignment, arithmetic, logical and time-value operators.
        /// </summary>
        public Tokenizer(string szExpression) : this(szExpression, ExpressionType.ET_ASSIGNMENT |
                                                                   ExpressionType.ET_ARITHMETIC |
                                                                   ExpressionType.ET_LOGICAL |
                                                                   ExpressionType.ET_TIMEVALUE)
        {
        }

        public Tokenizer(string szExpression, ExpressionType exType)
        {
            // Tokens matching these words in any case are uppercased; other identifiers and time
            // literals keep their case.
            List<string> keywordList = new List<string>()
                { "MOD", "FALSE", "TRUE", "NOT", "AND", "XOR", "OR", "SHL", "SHR", "ROL", "ROR", "ANY_TO_BOOL", "ANY_TO_USINT", "ANY_TO_BYTE", "ANY_TO_UINT", "ANY_TO_WORD", "ANY_TO_UDINT", "ANY_TO_DWORD", "ANY_TO_SINT", "ANY_TO_INT", "ANY_TO_DINT", "IF", "ELSE", "ELSIF", "END_IF", "THEN" };//Keep Time literal as it is.

            //Encapsulated expression
            m_szExpression = szExpression;

            //Regular expression Type
            m_exType = exType;

            //Creating Regular expression
            m_RegEx = new Regex(OperatorHelper.GetOperatorsRegEx(m_exType));

            //Split Expression 
            m_strarrTokens = SplitExpression(szExpression);

            //Reset Special characters 
            List<int> SetPosIndexes = new List<int>();
            for (int i = 0; i < m_strarrTokens.Count; i++)
            {
                if (keywordList.Contains(m_strarrTokens[i].ToUpper()))
                {
                    m_strarrTokens[i] = m_strarrTokens[i].ToUpper();
                }

                // Pattern ':= - ( x )': the minus is dropped and the index is saved, and after the
                // removal that index holds x, which the second pass negates; A, :=, -, (, 2, )
                // becomes A, :=, (, -2, ).
                if (i > 1 && m_strarrTokens.Count > i + 2 && m_strarrTokens[i].Equals("(") &&
                    m_strarrTokens[i - 2].Equals(":=") && m_strarrTokens[i - 1].Equals("-") && m_strarrTokens[i + 2].Equals(")")) //(:=-2);
                {
                    SetPosIndexes.Add(i);
                    m_strarrTokens.RemoveAt(i - 1);
                }
                // After '(' the minus joins the next operand, so (, -, B becomes (, -B.
                if (i > 1 && m_strarrTokens[i - 1].Equals("-") && m_strarrTokens[i - 2].Equals("("))
                {
                    m_strarrTokens[i] = "-" + m_strarrTokens[i];
                    m_strarrTokens.RemoveAt(i - 1);
                    // Stepping back keeps the next token from being skipped, because removing the
                    // minus shifted everything after it left by one.
                    i--;
                }
                else if (i > 1 && m_strarrTokens[i - 1].Equals("-") && m_strarrTokens[i - 2].Equals(":=") && !m_strarrTokens[i].Equals("("))
                {
                    // After ':=' the minus joins a plain operand, so A := -B gives -B; a following
                    // '(' is excluded because group negation is handled by saved position instead.
                    m_strarrTokens[i] = "-" + m_strarrTokens[i];
                    m_strarrTokens.RemoveAt(i - 1);
                    i--;
                }
                else if (i > 2 && m_strarrTokens[i - 2].Equals("-") && m_strarrTokens[i - 1].Equals("(") && m_strarrTokens[i - 3].Equals(":="))
                {
                    // A minus before a group after ':=' is removed and its position saved, unless
                    // the earlier case already took the single-operand group.
                    if (m_strarrTokens[i].Equals("-")) //(:=(-A-5-9);
                    {
                        // The inner minus moves onto the operand so the second pass toggles it
                        // back: A := -(-B-5) becomes A := (-B-5) with position 2 saved, and the
                        // second pass turns that into (B+5).
                        m_strarrTokens[i + 1] = "-" + m_strarrTokens[i + 1];
                        m_strarrTokens.RemoveAt(i);
                        m_strarrTokens.RemoveAt(i - 2);
                        SetPosIndexes.Add(i - 2);
                    }
                    else //(-2);
                    {
                        // Plain group: only the outer minus goes, so A := -(B-5) becomes A :=
                        // (B-5) with position 2 saved.
                        m_strarrTokens.RemoveAt(i - 2);
                        SetPosIndexes.Add(i - 2);
                    }
                }
            }

            //in case of pure numeric ex.(5:=-8); there will be an extra ')' to removed
            List<int> val = new List<int>();
            // Each saved position negates one group, scanning from that index up to the first ')'
            // not yet claimed in val. Integers not preceded by + or - change sign, an operand
            // right after '(' toggles its leading minus, and + and - swap. A := (B-5) saved at 2
            // ends as A := (-B+5).
            for (int j = 0; j < SetPosIndexes.Count; j++)
            {
                for (int i = 0; i < m_strarrTokens.Count; i++)
                {
                    // Each ")" at or after the saved position is recorded by its own index, so
                    // every group stops at its own ")".
                    if (i >= SetPosIndexes[j] && m_strarrTokens[i].Equals(")") && !val.Contains(i))
                    {
                        val.Add(i);
                        break;
                    }

                    //Reset double negation
                    if (i >= SetPosIndexes[j])
                    {
                        if (i > 0 && !m_strarrTokens[i - 1].Equals("+") && !m_strarrTokens[i - 1].Equals("-") && int.TryParse(m_strarrTokens[i], out int ival))
                        {
                            ival = -ival;
                            m_strarrTokens[i] = ival.ToString();

                        }
                        else if (i <= SetPosIndexes[j] + 1 && m_strarrTokens[i - 1].Equals("(") && !(i + 1 < m_strarrTokens.Count && m_strarrTokens[i + 1].Equals("(")) && !keywordList.Contains(m_strarrTokens[i]) && Regex.IsMatch(m_strarrTokens[i], @"^-?[A-Za-z0-9_.]+$"))
                        {
                            // Only the first operand after '(' (at most one past the saved index)
                            // is toggled, and only if it is not followed by '(' as a call and is
                            // not a keyword.
                            m_strarrTokens[i] = m_strarrTokens[i].StartsWith("-") ? m_strarrTokens[i].Substring(1) : "-" + m_strarrTokens[i];
                        }
                        else if (i > 0 && (m_strarrTokens[i]).Equals("+"))
                        {
                            m_strarrTokens[i] = "-";
                        }
                        else if (i > 0 && (m_strarrTokens[i]).Equals("-"))
                        {
                            m_strarrTokens[i] = "+";
                        }

                    }
                }

            }
        }

        /// <summary>
        /// Split Expression based on regular expression
        /// </summary>
        /// <param name="szExpression"></param>
        /// <returns></returns>
        public List<string> SplitExpression(string szExpression)
        {
            // Only lines whose very first character starts // and that are followed by a newline
            // are dropped. Every other line is kept with its newline, and text after the last
            // newline is kept as is, so a comment after code on the same line stays in the text.
            string szExpr = "";
            //character index in given string
            int indx = 0;
            //Comment Handling
            while (indx < szExpression.Length)
            {


                if (szExpression.IndexOf('\n', indx) > 0)
                {
                    //Trim :: \r .... \n
                    if (!(szExpression[indx].Equals('/') && szExpression[indx + 1].Equals('/')))
                    {
                        szExpr += szExpression.Substring(indx,
                            szExpression.IndexOf('\n', indx) + 1 - indx);
                    }

                    indx = szExpression.IndexOf('\n', indx) + 1;

                }
                else
                {
                    // "ST_Func\r\nVAR\r\nVAR_Function:Sint//Sum\r\nVar_Functionc_Block:ST_Func\r\n;"
                    szExpr += szExpression.Substring(indx, szExpression.Length - indx);
                    indx = szExpression.Length;
                }
            }

            // Regex.Split returns delimiter text only for capturing groups in the pattern; entries
            // are trimmed and blank ones dropped.
            return m_RegEx.Split(szExpr).Select(x => x.Trim()).Where(x => !string.IsNullOrWhiteSpace(x)).ToList();

        }
    }

}
