/*
 * Plain data holders for layers, map library names, object IDs and shape file settings, each
 * paired with a typed collection built on CollectionBase. Every collection adds only through its
 * typed Add and reads through a get-only indexer that casts the stored object back, so an
 * out-of-range index throws as CollectionBase's list does. ShapeFileF carries one layer's bounds,
 * drawing options, projection settings and DBF definition and record collections, which Empty
 * clears once.
 */
using System;
using System.Collections.Generic;

using GpsShapeNET;

namespace ShapeCollection
{
    public class LayerExtend
    {
        public string Name;
        /// <summary>
        /// Each LayerExtend creates its own Shape, so instances never share one.
        /// </summary>
        public Shape mShape = new Shape();
    }


    public class LayerExtendColl : System.Collections.CollectionBase
    {
        public virtual void Add(LayerExtend Extend)
        {
            List.Add(Extend);
        }

        public virtual LayerExtend this[int Index]
        {
            get
            {
                // Get-only: items are changed through the returned object or removed through the
                // CollectionBase members.
                return (LayerExtend)(List[Index]);
            }
        }
    }

    public class MapLibDef
    {
        public string Name;
    }


    public class MapLibDefColl : System.Collections.CollectionBase
    {
        public virtual void Add(MapLibDef MapLib)
        {
            List.Add(MapLib);
        }

        public virtual MapLibDef this[int Index]
        {
            get
            {
                return (MapLibDef)(List[Index]);
            }
        }
    }

    public class ObjID
    {
        public int ID = 0;

    }

    public class ObjIDColl : System.Collections.CollectionBase
    {
        public virtual void Add(ObjID ID)
        {
            List.Add(ID);
        }

        public virtual ObjID this[int Index]
        {
            get
            {
                return (ObjID)(List[Index]);
            }
        }
    }


    public class ShapeFileF
    {
        public string LayearName;
        public ShapeFileType shapeFileType;
        public DBFiles.DBFiles.TPolDBFDefColl PolDBFDefColl;
        public DBFiles.DBFiles.TRecordDBFColl RecordDBFColl;
        /// <summary>
        /// Bounds start at 0 and are not computed here.
        /// </summary>
        public double MinX, MinY, MaxX, MaxY;
        public bool LoadedDB = false;
        public int LoadPocetZaznamu = 0;
        public int LoadDelkaZaznamu = 0;
        public int LayerID = 0;
        public short R = 0;
        public short G = 0;
        public short B = 0;
        public short Rb = 0;
        public short Gb = 0;
        public short Bb = 0;
        public short labelIdx = 0;
        public bool LabelTransparent = false;
        public short Thickness = 1;
        public bool DispVerteces = false;
        public bool Visible = true;
        public bool Saved = true;
        public int TemplateID = 2;

        /// <summary>
        /// Defaults for a new layer: WGS 84 datum, no grid and zone 33N.
        /// </summary>
        public GpsToolsNET.Datum Datum = GpsToolsNET.Datum.WGS_84;
        public GpsToolsNET.Grid Grid = GpsToolsNET.Grid.NO_GRID;
        public string Zone = "33N";

        /// <summary>
        /// Set by Empty on every call, so only the first call can clear the collections.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Both collections are created here, so Empty can call Clear on them without null checks.
        /// </summary>
        public ShapeFileF()
        {
            PolDBFDefColl = new DBFiles.DBFiles.TPolDBFDefColl();
            RecordDBFColl = new DBFiles.DBFiles.TRecordDBFColl();
        }

        /// <summary>
        /// Clears the DBF definitions and records only when the first call passes true; a first
        /// call with false still marks the object done, so a later Empty(true) clears nothing.
        /// </summary>
        public void Empty(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    PolDBFDefColl.Clear();
                    RecordDBFColl.Clear();
                }
            }
            disposed = true;
        }

    }

    public class ShapeFiles : System.Collections.CollectionBase
    {
        public virtual void Add(ShapeFileF newShapeFile)
        {
            List.Add(newShapeFile);
        }

        public virtual ShapeFileF this[int Index]
        {
            get
            {
                return (ShapeFileF)(List[Index]);
            }
        }
    }





}
