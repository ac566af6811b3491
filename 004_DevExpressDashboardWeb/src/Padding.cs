/*
 * Mutable holder of four integer padding values for a dashboard item, converted to
 * DashboardItemPadding for internal use. The constructor takes the sides in the order left, right,
 * top, bottom, the same order ToInternalPadding passes on.
 */
using DevExpress.DashboardCommon.Service;

namespace DevExpress.DashboardWeb {
    /// <exclude/>
    public class Padding {
        int left;
        int right;
        int bottom;
        int top;

        public Padding(int left, int right, int top, int bottom) {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        /// <summary>
        /// Sets every side to one value, so Padding(5) gives 5 on each side.
        /// </summary>
        public Padding(int all)
            : this(all, all, all, all) {
        }

        public int Left {
            get { return left; }
            set { left = value; }
        }

        public int Right {
            get { return right; }
            set { right = value; }
        }

        public int Top {
            get { return top; }
            set { top = value; }
        }

        public int Bottom {
            get { return bottom; }
            set { bottom = value; }
        }

        internal DashboardItemPadding ToInternalPadding() {
            // Values are passed through without range checks, so negative padding is kept as is.
            return new DashboardItemPadding(left, right, top, bottom);
        }
    }
}
