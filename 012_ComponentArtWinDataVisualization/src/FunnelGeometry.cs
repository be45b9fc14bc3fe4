using System;
using System.Windows;
namespace ComponentArt.Win.DataVisualization.Charting {
    /// <summary>
    /// Maps a relative value in 0..1 to a vertical position inside a Width x Height funnel: a cone
    /// from FunnelH0 down to the neck, then a straight tube of radius FunnelR1 down to FunnelH1.
    /// Call PrepareCoordinates after changing any input before using the Funnel* values.
    /// </summary>
    internal class FunnelGeometry {
        internal FunnelGeometry() {
            this.RelativeNeckHeight = 0.25;
            this.RelativeNeckRadius = 0.25;
            this.RadiusRatio = 2.0 / 10.0;
            // This assignment overrides the one above, so the default ellipse ratio is 0 and
            // slices render flat unless a caller sets it.
            this.RadiusRatio = 0;
            this.RelativeSegmentGap = 1.0 / 100;
            this.ProportionMeasure = ProportionMeasure.Volume;
            this.RelativeSideSpace = 0;
        }
        internal bool HasReflection {
            get;
            set;
        }
        internal double Width {
            get;
            set;
        }
        internal double Height {
            get;
            set;
        }
        internal double RadiusRatio {
            get;
            set;
        }
        internal double RelativeNeckRadius {
            get;
            set;
        }
        internal double RelativeNeckHeight {
            get;
            set;
        }
        internal double RelativeSegmentGap {
            get;
            set;
        }
        internal double RelativeSideSpace {
            get;
            set;
        }
        internal ProportionMeasure ProportionMeasure {
            get;
            set;
        }
        internal double FunnelXC {
            get;
            private set;
        }
        internal double FunnelH0 {
            get;
            private set;
        }
        internal double FunnelH1 {
            get;
            private set;
        }
        internal double FunnelHNeck {
            get;
            private set;
        }
        internal double FunnelR0 {
            get;
            private set;
        }
        internal double FunnelR1 {
            get;
            private set;
        }
        /// <summary>
        /// Radius shrinks linearly from FunnelR0 at FunnelH0 to FunnelR1 at the neck and stays
        /// FunnelR1 below it; above FunnelH0 the same line extrapolates to a wider radius.
        /// </summary>
        internal double FunnelRadius(double H) {
            if(H < this.FunnelHNeck) {
                double a = (H - this.FunnelH0) / (this.FunnelHNeck - this.FunnelH0);
                return a * this.FunnelR1 + (1 - a) * this.FunnelR0;
            }
            else {
                return this.FunnelR1;
            }
        }
        internal Point Polar(double angle, double H) {
            // Angle 0 is the right edge and PI the left; sin shifts the point vertically by up to
            // radius*RadiusRatio, so 0..PI traces the lower half of the ellipse and PI..2PI the
            // upper half. The radius is then taken at the shifted height.
            double H1 = H + this.FunnelRadius(H) * this.RadiusRatio * Math.Sin(angle);
            return new Point(
                this.FunnelXC + this.FunnelRadius(H1) * Math.Cos(angle),
                H1);
        }
        internal void PrepareCoordinates() {
            this.FunnelXC = this.Width / 2;
            // Leaves room above the top ellipse, whose vertical half-axis is R0*RadiusRatio, about
            // Width*RadiusRatio/2.
            this.FunnelH0 = this.Width * this.RadiusRatio / 2;
            this.FunnelH1 = this.Height - this.Width * this.RadiusRatio * this.RelativeNeckRadius / 2;
            // With RelativeNeckHeight 0.25 the neck starts a quarter of the usable height above
            // the bottom.
            this.FunnelHNeck = this.FunnelH1 - (this.FunnelH1 - this.FunnelH0) * this.RelativeNeckHeight;
            this.FunnelR0 = this.Width * (0.5 - this.RelativeSideSpace);
            // Example: Width 200, side space 0 gives R0 100 and, at 0.25, R1 25.
            this.FunnelR1 = this.FunnelR0 * this.RelativeNeckRadius;
        }
        /// <summary>
        /// valueRelative is the cumulative share in 0..1; 0 maps to FunnelH0 and 1 to FunnelH1.
        /// </summary>
        internal double H(double valueRelative) {
            switch(this.ProportionMeasure) {
                case ProportionMeasure.Height: return this.HLinear(valueRelative);
                case ProportionMeasure.Area: return this.HQuadratic(valueRelative);
                case ProportionMeasure.Volume: return this.HQubic(valueRelative);
                default:
                    // An unknown enum value is reported and falls back to 0, the top of the
                    // canvas.
                    Utils.ExceptionHandler(
                    this, new NotSupportedException("ProportionMeasure value '" + this.ProportionMeasure + "' not handled."));
                    return 0;
            }
        }
        private double HLinear(double valueRelative) {
            return valueRelative * this.FunnelH1 + (1 - valueRelative) * this.FunnelH0;
        }
        private double HQuadratic(double valueRelative) {
            //h==Q(x)==a*x^2+b*x+c
            //cross point: Q(1)=H1
            //coefficient of x: Q'(x)==2*a*x+b==(R1-R0)/(H1-H0) <=> b==(R1-R0)/(H1-H0) -2a
            //Q(Hn)==H0 /// a*hn^2+b*hn+c==H0
            //Q(1)==H1 /// a*1^2+b*1+c==H1
            //==>
            //a*hn*hn+b*hn+(1-a*1-b)==H0 <=> a*hn*hn+b*hn+1 -a -((R1-R0)/(H1-H0) -2a) == H0
            //a*(hn*hn -(1 -2)) + b*(hn-1) + (1-H0) == 0
            //a*(hn*hn+1) + b*(hn-1) + (1-H0) == 0
            //a*(hn*hn+1)/(hn-1) + b + (1-H0)/(hn-1) == 0
            //b == -a*(hn*hn+1)/(hn-1) -(1-H0)/(hn-1)
            //variable substitution:
            // p==-a*(hn*hn+1)/(hn-1) => a==-p*(hn-1)/(hn*hn+1) && R0==b==p-(1-H0)/(hn-1) <=> p==b+(1-H0)/(hn-1)
            // q==-(1-H0)/(hn-1)      => b==p+q
            //--=> result: a==-p*(hn-1)/(hn*hn+1); b==p+q; c==r
            //
            //recalculating the increase of 'heights' (relative to H0):
            //  dH(x) == H(x) - H0
            //  Shape.FunnelH0 ==> 0;
            // so
            //  H(x) == dH(x) + H0
            // then for nicer formulas tweak (substitute) values:
            // R0 = R0 / (1 - H0)
            // R1 = R1 / (1 - H0)
            //and f == 1 / (1 - H0)
            var hn = (this.FunnelHNeck - this.FunnelH0) / (this.FunnelH1 - this.FunnelH0);
            // Values are in height fractions; r is the normalised area of the cone part and s the
            // total area, so after division the cone covers 0..r and the tube r..1.
            var p  = -0.5 * (this.FunnelR0 - this.FunnelR1) / hn;
            var q  = this.FunnelR0;
            var r  = p * hn * hn + q * hn;
            var s  = r + (1 - hn) * this.FunnelR1;
            p /= s;
            q /= s;
            r /= s;
            double dh;
            //in primary (desired) coordinates:
            if(valueRelative < r)
                dh = p == 0 ? valueRelative / q : (-q + Math.Sqrt(q * q + 4 * p * valueRelative)) / (2 * p);
            else {
                // Tube area grows linearly, so the remainder interpolates from the neck to the
                // bottom.
                var vd  = (valueRelative - r) / (1 - r);
                dh = vd + (1 - vd) * hn;
            }
            return this.HLinear(dh);
        }
        private double HQubic(double valueRelative) {
            //h(x) == alpha*x+beta
            //Rad(x) == gamma*x+delta
            //Rad(x)==H0 <=> x==0
            //Rad(Hn)==H1 <=> x==Hn
            //solving Rad(x) ==> delta==R0, gamma == (R1-R0)/Hn
            //recalculating the increase of 'heights' (relative to H0):
            //  dH(x) == H(x) - H0
            //  dRad(x) == Rad(x) - H0
            //  dH(0)=0 && dRad(0)==R0-H0  //old Shape.FunnelH0==H0
            //  new Shape.FunnelH0 = 0;
            // so
            //h(x) == alpha*x
            //dRad(x) == gamma*x+delta
            //then for nicer formulas tweak (substitute) values:  
            // R0 = (R0 - H0) / (Hn - H0)
            // R1 = (R1 - H0) / (H1 - H0)
            // Hn = 1
            // At the end all have to be recalculated
            var hn = this.FunnelHNeck - this.FunnelH0;
            var h1 = this.FunnelH1 - this.FunnelH0;
            var gamma = (this.FunnelR1 - this.FunnelR0) / hn;
            var delta = this.FunnelR0;
            // Integral of radius^3-style volume term for the cone, (Rn^3 - R0^3)/(3*gamma); when
            // gamma is 0 (R0 equals R1) the cone is a column with volume term hn*R0^2.
            var f1   = gamma == 0 ? hn * delta * delta : (Math.Pow(gamma * hn + delta, 3) - Math.Pow(delta, 3)) / (3 * gamma);
            // The tube adds height times R1 squared; both terms omit the shared constant factor,
            // so their ratio stays correct.
            var f1n  = f1 + (h1 - hn) * this.FunnelR1 * this.FunnelR1;
            var valueAbs = valueRelative * f1n;
            double dh;
            if(valueAbs < f1)
                dh = this.FunnelH0 + (gamma == 0 ? valueAbs / (delta * delta) : (Math.Pow(valueAbs * 3 * gamma + delta * delta * delta, 1.0 / 3.0) - delta) / gamma);
            else {
                // Past the cone, volume grows linearly with height, so interpolate from the neck
                // to FunnelH1.
                var vhd = (valueAbs - f1) / (f1n - f1);
                dh = vhd * this.FunnelH1 + (1 - vhd) * this.FunnelHNeck;
            }
            return dh;
        }
    }
}
