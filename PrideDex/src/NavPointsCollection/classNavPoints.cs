/*
 * Holds navigation points, each a description with a longitude and latitude, in a typed list built
 * on CollectionBase.
 */
using System;
using System.Collections;

namespace NavPointsCollection
{
	#region NavPoint
	public class mNavPoint
    {
        public string description;
        public double Lon;
        public double Lat;

        public mNavPoint() {}
	}
	#endregion
	
	#region NavPoints
	/// <summary>
	/// Items live in CollectionBase's untyped List, and the indexer casts them back to mNavPoint.
	/// The indexer is read-only, so an item can only be replaced through List itself.
	/// </summary>
	public class NavPoints:System.Collections.CollectionBase
	{
        public virtual void Add(mNavPoint navPoint)
		{
			List.Add(navPoint);
		}

        public virtual mNavPoint this[int Index] 
		{
            get { return (mNavPoint)List[Index]; }
		}

	}
	#endregion
}
