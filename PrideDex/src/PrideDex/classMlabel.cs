/*
 * A text label pinned to a longitude and latitude, plus a typed collection that stores labels in
 * CollectionBase's list. Labels can be added, read and replaced by index, and the collection can
 * be counted.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace PrideDex
{
    /// <summary>
    /// Each property only reads or writes its private field; the coordinates default to 0 until the
    /// constructor sets them.
    /// </summary>
    public class mLabel
    {
        private string Text;
        private double Lon = 0;
        private double Lat = 0;

        public mLabel(double lon, double lat, string text)
        {
            Lon = lon;
            Lat = lat;
            Text = text;
        }

        public double lon
        {
            get
            {
                return Lon;
            }
            set
            {
                Lon = value;
            }
        }

        public double lat
        {
            get
            {
                return Lat;
            }
            set
            {
                Lat = value;
            }
        }

        public string text
        {
            get
            {
                return Text;
            }
            set
            {
                Text = value;
            }
        }
    }

    public class LabelsCollection : System.Collections.CollectionBase
    {
        //Modify the collection by accessing the  
        //underlying IList object. 
        public mLabel this[int index]
        {
            get { return ((mLabel)List[index]); }
            set { List[index] = value; }
        }

        public void Add(mLabel MLabel)
        {
            List.Add(MLabel);
        }
        /// <summary>
        /// Reports how many labels the underlying list holds.
        /// </summary>
        public int Count()
        {
            return List.Count;
        }
    }
}
