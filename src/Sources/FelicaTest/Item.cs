/*
 * Holds an id and name with start and end program strings, each paired with an option list split
 * from one string.
 */
using System;
using System.Windows.Forms;

namespace FelicaTest
{
    public class Item
    {
        public long id;

        public string name;
        public string programStart;
        public string[] optionsStart;
        public string programEnd;
        public string[] optionsEnd;

        public Item(long id, string name, string programStart, string optionStart, string programEnd, string optionEnd, char optionSeparator)
        {
            this.id = id;

            this.name = name;
            this.programStart = programStart;
            this.programEnd = programEnd;

            // A string without the separator splits into a one-element array; a null option string
            // throws here.
            this.optionsStart = optionStart.Split(optionSeparator);
            this.optionsEnd = optionEnd.Split(optionSeparator);
        }
    }
}
