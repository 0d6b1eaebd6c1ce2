/*
 * Produces a name not yet in use by filling a number into a format string and counting upward
 * until a uniqueness test accepts the result. The overloads taking a list of existing names turn
 * it into a NameComparer set and use "not contained" as the test; the others take the test
 * directly.
 */
using System;
using System.Collections.Generic;

namespace IXRARIX.Data
{
    public class NameGenerator
    {
        private const string GENERATED_NAME_SUFFIX = " {0}";
        private const int NAME_START_NUMBER = 1;

        public static string Generate(string baseName,
                                      IEnumerable<string> existingNames, 
                                      bool trustTrim, 
                                      bool alwaysAddNumber)
        {
            var hash = new NameComparer(existingNames, trustTrim);
            // trustTrim applies both to the existing names and to each candidate checked against
            // them.
            return Generate(baseName, s => !hash.Contains(s, trustTrim), alwaysAddNumber);
        }

        public static string Generate(string baseName, 
                                      Func<string,bool> uniqueTest, 
                                      bool alwaysAddNumber)
        {
            // baseName becomes format text, so any braces in it are read by string.Format.
            var format = baseName + GENERATED_NAME_SUFFIX;
            if(alwaysAddNumber)
            {
                return Generate(format, uniqueTest, NAME_START_NUMBER);
            }
            else
            {
                // Without the forced number the bare base name is tried first; with existing
                // "Layer" and "Layer 1", both "Layer" and "Layer 1" are rejected and "Layer 2" is
                // returned.
                return Generate(baseName, format, uniqueTest, NAME_START_NUMBER);
            }
        }

        public static string Generate(string nameFormat,
                                      IEnumerable<string> existingNames,
                                      bool trustTrim,
                                      int startNumber = NAME_START_NUMBER)
        {
            var hash = new NameComparer(existingNames, trustTrim);
            return Generate(nameFormat, s => !hash.Contains(s, trustTrim), startNumber);
        }

        public static string Generate(string nameFormat, 
                                      Func<string,bool> uniqueTest, 
                                      int startNumber)
        {
            string name = string.Format(nameFormat, startNumber);
            // uniqueTest must eventually accept a candidate; otherwise this loop keeps counting.
            while(!uniqueTest(name))
            {                
                name = string.Format(nameFormat, ++startNumber);
            }

            return name;
        }

        public static string Generate(string firstName,
                                      string newNameFormat,                                       
                                      Func<string,bool> uniqueTest, 
                                      int startNumber)
        {
            if(uniqueTest(firstName))
            {
                return firstName;
            }

            return Generate(newNameFormat, uniqueTest, startNumber);
        }
    }
}
