/*
 * Value type describing one key: id and value bytes, a key string, optional path data and optional
 * position points. The three constructors differ only in which of the last two they fill.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace BelteTor
{
    public struct KeyUnit
    {
        public Byte             Id;
        public Byte             Value;
        public String           KeyString;
        public String           PathData;
        public PointCollection  PositionPoints;

        public KeyUnit(Byte id, Byte value, String keyString, params Point[] points)
        {
            Id                  =   id;
            Value               =   value;
            KeyString           =   keyString;
            PathData            =   "";

            // The params points are copied into a new WPF PointCollection, so later edits to it do
            // not touch the caller's array. When no points are passed, the collection is empty
            // rather than null.
            PositionPoints      =   new PointCollection();
            foreach(Point p in points)
            {
                PositionPoints.Add(p);
            }
        }

        public KeyUnit(Byte id, Byte value, String keyString, String pathData, params Point[] points)
        {
            Id                  =   id;
            Value               =   value;
            KeyString           =   keyString;
            PathData            =   pathData;

            PositionPoints = new PointCollection();
            foreach (Point p in points)
            {
                PositionPoints.Add(p);
            }
        }

        public KeyUnit(Byte id, Byte value, String keyString, String pathData)
        {
            Id                  =   id;
            Value               =   value;
            KeyString           =   keyString;
            PathData            =   pathData;
            // Only this overload leaves PositionPoints null, so readers must check it before
            // iterating.
            PositionPoints      =   null;
        }
    }
}
