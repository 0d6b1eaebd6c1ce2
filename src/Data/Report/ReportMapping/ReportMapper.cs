/*
 * Lays out report tables of given width and height on a sheet of fixed width, with one horizontal
 * band per GroupingID, and returns each table's (x, y) position. Map runs the constructor, which
 * walks the groups in ascending GroupingID order, packs each group with MapGroup and shifts it
 * below the previous group. MapGroup passes the group's sizes to a mapper as ImageInfo items and
 * reads the placements back from the returned Sprite, matching them to tables by reference.
 * Results come back in the order of the input list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXRARIX.Core.Utility;

namespace IXRARIX.Data.Report.ReportMapping
{
    public class ReportMapper
    {
        /// <summary>
        /// Takes tables with their dimensions and maps them onto an imaginary 'sheet'; this functionality is useful for printing and generating tables
        /// so their contents are more compact
        /// </summary>

        public static List<Tuple<double,double>> Map(List<Tuple<IReportTable, double, double>> tablesIn, double reportWidth)
        {
            // Positions come from the constructor through its out parameter; the instance holds no
            // state of its own and is discarded.
            List<Tuple<double, double>> tablesOut;
            ReportMapper m = new ReportMapper(tablesIn, reportWidth, out tablesOut);
            return tablesOut;
        }

        public ReportMapper(List<Tuple<IReportTable, double, double>> tablesIn, double reportWidth, out List<Tuple<double, double>> tablesOut)
        {
            // Groups are visited from the lowest to the highest GroupingID; an empty input list
            // makes First throw InvalidOperationException.
            int currentID = tablesIn.OrderBy(tup => tup.Item1.GroupingID).First().Item1.GroupingID;
            int finalId = tablesIn.OrderBy(tup => tup.Item1.GroupingID).Last().Item1.GroupingID;

            // Top y of the current group's band; MapGroup's offsets are relative to 0, and this
            // value is added to them.
            double oldY = 0;

            List<Tuple<IReportTable, double, double>> newTablesIn = new List<Tuple<IReportTable, double, double>>();
            List<Tuple<IReportTable, double, double>> tableList = tablesIn.OrderBy(tup => tup.Item1.GroupingID).ToList();

            while (currentID <= finalId)
            {
                List<Tuple<IReportTable, double, double>> tablesInGroup = tableList.Where(tup => tup.Item1.GroupingID == currentID).ToList();

                List<Tuple<double, double>> tablesOutGroup;
                // Offsets come back in the same order as tablesInGroup, so index i pairs each
                // table with its own position.
                MapGroup(tablesInGroup, reportWidth, out tablesOutGroup);

                List<Tuple<Tuple<IReportTable, double, double>, Tuple<double, double>>> tablesWithOffsets = new List<Tuple<Tuple<IReportTable, double, double>, Tuple<double, double>>>(); 
                for(int i = 0; i < tablesInGroup.Count(); i++)
                {
                    tablesWithOffsets.Add(new Tuple<Tuple<IReportTable, double, double>, Tuple<double, double>>(tablesInGroup[i], tablesOutGroup[i]));
                }

                List<Tuple<Tuple<IReportTable, double, double>, Tuple<double, double>>> sortedTables = tablesWithOffsets.OrderBy(tup => tup.Item2.Item2).ToList();

                List<Tuple<IReportTable, double, double>> newTablesInGroup = new List<Tuple<IReportTable, double, double>>();
                double max = 0;
                for(int i = 0; i < sortedTables.Count(); i++)
                {
                    // Bottom edge of this table on the whole sheet: its group-relative y plus the
                    // band top plus the table's height.
                    double h = sortedTables[i].Item2.Item2 + oldY + sortedTables[i].Item1.Item3;
                    
                    newTablesInGroup.Add(new Tuple<IReportTable, double, double>(sortedTables[i].Item1.Item1, sortedTables[i].Item2.Item1, sortedTables[i].Item2.Item2 + oldY));

                    if (h > max)
                    {
                        max = h;
                    }
                }

                newTablesIn.AddRange(newTablesInGroup);

                // The next band starts one unit below the lowest table bottom in this group. For
                // example, a first group with a single table 50 high is placed at (0, 0), so max
                // is 50 and the next group starts at y = 51.
                oldY = max + 1;

                // Because tableList is sorted by GroupingID, the current group is exactly its
                // first Count entries.
                tableList.RemoveRange(0, tablesInGroup.Count());

                if(tableList.Count() > 0)
                {
                    // Jumps straight to the next existing ID, so gaps between GroupingID values
                    // are skipped rather than looped over.
                    currentID = tableList.First().Item1.GroupingID;
                }
                else
                {
                    currentID = finalId + 1;
                }
            }

            tablesOut = new List<Tuple<double, double>>();

            // Rebuilds the result in the caller's order by looking tables up by reference; if one
            // table object appears twice, both entries get the first position found.
            foreach (var table in tablesIn)
            {
                var val = newTablesIn.FirstOrDefault(tup => tup.Item1 == table.Item1);
                
                if(val != null)
                    tablesOut.Add(new Tuple<double, double>(val.Item2, val.Item3));
            }
        }


        private void MapGroup(List<Tuple<IReportTable,double,double>> tablesIn, double reportWidth, out List<Tuple<double, double>> tablesOut)
        {
            tablesOut = new List<Tuple<double, double>>();

            if (tablesIn.Count < 1)
            {
                return;
            }
            else if (tablesIn.Count == 1)
            {
                // A single table needs no packing and sits at the group's origin, without calling
                // the mapper.
                tablesOut.Add(new Tuple<double, double>(0, 0));
                return;
            }

            List<IImageInfo> imageInfoList = new List<IImageInfo>();
            foreach (var table in tablesIn)
            {
                // Sizes are truncated to whole units for the mapper; the table reference is kept
                // so each placement can be traced back to its table.
                ImageInfo inf = new ImageInfo((int)table.Item2, (int)table.Item3, table.Item1);
                imageInfoList.Add(inf);
            }

            ICanvas c = new Canvas();

            // The canvas width is the report width plus one, and the height is effectively
            // unbounded, so only the width limits the packing.
            c.SetCanvasDimensions((int)(reportWidth+1), Int32.MaxValue);
            IMapperReturningStats<Sprite> mapper = new MapperOptimalEfficiency<Sprite>(c, 1f, 100);
            MapperStats stats = new MapperStats();

            Sprite sprite = mapper.Mapping(imageInfoList, stats, (int)reportWidth);

            // Filled by index so the output lines up with tablesIn, whatever order the mapper
            // returns its placements in.
            Tuple<double, double>[] tablesOutCopy = new Tuple<double, double>[tablesIn.Count];

            foreach (IMappedImageInfo inf in sprite.MappedImages)
            {
                ImageInfo inf2 = inf.ImageInfo as ImageInfo;

                // Matches by reference; First throws if the mapper returns a table that is not in
                // this group.
                int i = tablesIn.IndexOf( tablesIn.First(t => t.Item1 == inf2.Table) );

                if(i >= 0 && i < tablesIn.Count)
                {
                    Tuple<double, double> tup = new Tuple<double, double>(inf.X, inf.Y);
                    tablesOutCopy[i] = tup;
                }
                else
                {
                    Debugging.AssertCondition(false, "Bad index");
                }
            }

            tablesOut = tablesOutCopy.ToList();
        }

        /// <summary>
        /// Adapts a table's truncated size to the mapper's IImageInfo while keeping the table
        /// reference.
        /// </summary>
        public class ImageInfo : IImageInfo
        {
            private int m_width;
            private int m_height;
            private IReportTable m_table;

            public int Width
            {
                get { return m_width; }
                private set { m_width = value; }
            }

            public int Height
            {
                get { return m_height; }
                private set { m_height = value; }
            }

            public IReportTable Table
            {
                get { return m_table; }
                private set { m_table = value; }
            }

            public ImageInfo(int width, int height, IReportTable table)
            {
                Width = width;
                Height = height;
                Table = table;
            }
        }

        /// <summary>
        /// Bounding box of all placed items; its width and height only grow as images are added.
        /// </summary>
        public class Sprite : ISprite
        {
            private List<IMappedImageInfo> _mappedImages;
            private int _width;
            private int _height;

            /// <summary>
            /// Access the mapped images.
            /// </summary>
            public List<IMappedImageInfo> MappedImages
            {
                get { return _mappedImages; }
            }

            /// <summary>
            /// Get the width of sprite. Read only.
            /// </summary>
            public int Width
            {
                get { return _width; }
            }

            /// <summary>
            /// Get the height of sprite. Read only.
            /// </summary>
            public int Height
            {
                get { return _height; }
            }
            /// <summary>
            /// Number of pixels in sprite (height x width). Read only.
            /// </summary>
            public int Area
            {
                get { return _width * _height; }
            }

          

            public Sprite()
            {
                _mappedImages = new List<IMappedImageInfo>();
                _width = 0;
                _height = 0;
            }
            /// <summary>
            /// Add one imageLocation to the existing sprite. Increases height and with of sprite if needed.
            /// </summary>
          
            public void AddMappedImage(IMappedImageInfo imageLocation)
            {
                _mappedImages.Add(imageLocation);
                IImageInfo currentImage = imageLocation.ImageInfo;

                // For example, an image of width 30 and height 40 placed at (10, 20) makes the
                // sprite at least 40 wide and 60 high.
                int newHeight = imageLocation.Y + currentImage.Height;
                int newWidth = imageLocation.X + currentImage.Width;

                if (_height < newHeight)
                {
                    _height = newHeight;
                }
                if (_width < newWidth)
                {
                    _width = newWidth;
                }
            }
        }
    }
}
