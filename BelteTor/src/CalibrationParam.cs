/*
 * Named calibration record that adds a data byte array and a template flag to the inherited
 * landing and lifted distances, and can match itself against another record.
 */
using System;
using System.Linq;

namespace BelteTor
{
    [Serializable]
    public class CalibrationParam : LiftedDistanceParam
    {
        private String              _name;
        private Boolean             _isTemplate;
        private Byte[]              _data;

        public String Name 
        { 
            get { return _name; }  
            set { SetValue(ref _name, value, true, "Name");  }  
        }

        public Boolean IsTemplate  
        {
            get { return _isTemplate; }  
            set { SetValue(ref _isTemplate, value, true, "IsTemplate");  }   
        }
        public Byte[] Data 
        {
            get { return _data; }  
            set { _data = value; }  
        }     

        public CalibrationParam()
        {
        }

        /// <summary>
        /// The landingDistance parameter comes before liftedDistance, the reverse of the order in
        /// which they are assigned below.
        /// </summary>
        public CalibrationParam(String name, Byte landingDistance, Byte liftedDistance, Byte[] data, bool isTemplate = false)
        {
            Name = name;
            LiftedDistance = liftedDistance;
            LandingDistance = landingDistance;
            Data = data;
            IsTemplate = isTemplate;
        }

        /// <summary>
        /// Name and IsTemplate are ignored. Data is compared element by element, and SequenceEqual
        /// throws ArgumentNullException if either Data is null.
        /// </summary>
        public bool Compare(CalibrationParam caliParam)
        {
            return LandingDistance == caliParam.LandingDistance &&
                   LiftedDistance == caliParam.LiftedDistance &&
                   Data.SequenceEqual<Byte>(caliParam.Data);
        }
    }
}
