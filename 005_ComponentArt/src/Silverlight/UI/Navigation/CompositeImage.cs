/*
 * Draws one image across a quadrilateral by splitting it into two triangular paths, each filled
 * with the image and placed by its own affine matrix. The constructor applies the XAML template at
 * once, so OnApplyTemplate has found every named part before SetImage or SetPosition use them.
 * SetImage gives the same picture to both triangle brushes and the full image. SetPosition then
 * maps the triangles so the image's top-left, top-right, bottom-left and bottom-right corners land
 * on p1, p2, p3 and p4.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
namespace ComponentArt.Silverlight.UI.Navigation
{
	internal class CompositeImage : Control
	{
		/// <summary>
		/// Extra size, in output units, that UpdatePosition adds to each triangle's bounding box so
		/// the two halves overlap slightly along their shared edge.
		/// </summary>
		public Double overlap = 1.5;
		public Canvas image_canvas;
		public Path upperpath;
		public Point[] points;
		public string image;
		public int Index;
		/// <summary>
		/// Each path is the triangle (0,0), (100,0), (0,100) in a 100 by 100 box. The ScaleX values
		/// here are replaced by UpdatePosition, and the Image starts collapsed.
		/// </summary>
		private const string CompositeImageTemplate = "<ControlTemplate " +
			@"xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""
                 xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"">"+
			@"<Canvas x:Name=""image_canvas"">"+
			"<Path x:Name=\"upperpath\"\r\n          Width=\"100\" Height=\"100\"\r\n          Data=\"M 0,0\r\n                100,0\r\n               0,100\">" +
			@"  <Path.RenderTransform>
        <TransformGroup>
            <ScaleTransform x:Name=""upperpath_scale"" ScaleX=""1.01"" CenterX=""25"" CenterY=""25"" />
            <MatrixTransform x:Name=""upperpath_matrix"" />
        </TransformGroup>
   </Path.RenderTransform>
   <Path.Fill>
        <ImageBrush x:Name=""upperpath_image""
             AlignmentX=""Left"" AlignmentY=""Top"" >
            <ImageBrush.RelativeTransform>
                <MatrixTransform x:Name=""upperpath_image_matrix""/>
            </ImageBrush.RelativeTransform>
        </ImageBrush>
   </Path.Fill>
</Path>" +
			"<Path x:Name=\"lowerpath\"\r\n          Width=\"100\" Height=\"100\"\r\n          Data=\"M 0,0\r\n                100,0\r\n               0,100\">" +
			@"  <Path.RenderTransform>
        <TransformGroup>
            <ScaleTransform x:Name=""lowerpath_scale"" ScaleX=""1.01"" CenterX=""25"" CenterY=""25"" />
            <MatrixTransform x:Name=""lowerpath_matrix"" />
        </TransformGroup>
   </Path.RenderTransform>
   <Path.Fill>
        <ImageBrush x:Name=""lowerpath_image""
             AlignmentX=""Left"" AlignmentY=""Top"" >
            <ImageBrush.RelativeTransform>
                <MatrixTransform x:Name=""lowerpath_image_matrix""/>
            </ImageBrush.RelativeTransform>
        </ImageBrush>
   </Path.Fill>
</Path>" +
			@"<Image Visibility=""Collapsed"" x:Name=""full_image""></Image>
</Canvas>
</ControlTemplate>";

		public CompositeImage() {
			this.Template = (ControlTemplate)XamlReader.Load(CompositeImageTemplate);
			// Applying now runs OnApplyTemplate, which fills the part fields the other methods
			// dereference.
			this.ApplyTemplate();
		}

		public void SetImage(ImageSource baseImageSource, ImageSource imageSource)
		{
            // With a base source, imageSource's URI text is appended to baseImageSource's, and
            // each target gets its own new BitmapImage. Both sources are cast to BitmapImage.
            if (baseImageSource != null)
            {
                full_image.Source = new BitmapImage(new Uri(((BitmapImage)baseImageSource).UriSource + ((BitmapImage)imageSource).UriSource.ToString(), UriKind.RelativeOrAbsolute));
                upperpath_image.ImageSource = new BitmapImage(new Uri(((BitmapImage)baseImageSource).UriSource + ((BitmapImage)imageSource).UriSource.ToString(), UriKind.RelativeOrAbsolute));
                lowerpath_image.ImageSource = new BitmapImage(new Uri(((BitmapImage)baseImageSource).UriSource + ((BitmapImage)imageSource).UriSource.ToString(), UriKind.RelativeOrAbsolute));
            }
            else
            {
                full_image.Source = imageSource;
                upperpath_image.ImageSource = imageSource;
                lowerpath_image.ImageSource = imageSource;
            }
		}

		ScaleTransform upperpath_scale;
		MatrixTransform upperpath_matrix;
		MatrixTransform upperpath_image_matrix;
		ImageBrush upperpath_image;

		public Path lowerpath;
		ScaleTransform lowerpath_scale;
		MatrixTransform lowerpath_matrix;
		MatrixTransform lowerpath_image_matrix;
		ImageBrush lowerpath_image;
		ScaleTransform full_image_scale;
		MatrixTransform full_image_matrix;
		internal Image full_image;
		public override void OnApplyTemplate()
		{
			full_image = this.GetTemplateChild("full_image") as Image;

			upperpath_scale = this.GetTemplateChild("upperpath_scale") as ScaleTransform;
			upperpath_matrix = this.GetTemplateChild("upperpath_matrix") as MatrixTransform;

			upperpath_image_matrix = this.GetTemplateChild("upperpath_image_matrix") as MatrixTransform;
			upperpath_image = this.GetTemplateChild("upperpath_image") as ImageBrush;
			upperpath = this.GetTemplateChild("upperpath") as Path;

			lowerpath_scale = this.GetTemplateChild("lowerpath_scale") as ScaleTransform;
			lowerpath_matrix = this.GetTemplateChild("lowerpath_matrix") as MatrixTransform;
			lowerpath_image_matrix = this.GetTemplateChild("lowerpath_image_matrix") as MatrixTransform;
			lowerpath_image = this.GetTemplateChild("lowerpath_image") as ImageBrush;
			lowerpath = this.GetTemplateChild("lowerpath") as Path;
			image_canvas = this.GetTemplateChild("image_canvas") as Canvas;

			upperpath_image_matrix.Matrix = new Matrix(1, 0, 0, 1, 0, 0);
			// Maps (u,v) to (u+v-1, 1-u). Image corners (1,0), (1,1) and (0,1) land on brush
			// points (0,0), (1,0) and (0,1), so the lower triangle shows the image's lower-right
			// half.
			lowerpath_image_matrix.Matrix = new Matrix(1, -1, 1, 0, -1, 1);
		}
        public void SetPosition(Point p1, Point p2, Point p3, Point p4)
        {
            points = new Point[4];
            points[0] = p1;
            points[1] = p2;
            points[2] = p3;
            points[3] = p4;
            // Treats p1 to p3 as an axis-aligned box: width comes from p1 to p2 and height from p1
            // to p3.
            Canvas.SetLeft(full_image, p1.X);
            Canvas.SetTop(full_image, p1.Y);
            full_image.Width = (p2.X - p1.X);
            full_image.Height = (p3.Y - p1.Y);

            full_image.Opacity = .5;
            UpdatePosition(p1, p2, p3, upperpath_matrix, upperpath_scale);
            // Lower path corners (0,0), (100,0) and (0,100) go to p2, p4 and p3, matching the
            // brush transform set in OnApplyTemplate.
            UpdatePosition(p2, p4, p3, lowerpath_matrix, lowerpath_scale);
        }
		public void UpdatePosition(Point p1, Point p2, Point p3, MatrixTransform transform, ScaleTransform scale)
		{
			// Scaling by .01 turns the 100-unit path edges into the vectors p2-p1 and p3-p1, with
			// p1 as the offset. For example, p1 (10,20) and p2 (210,20) give a = 2 and c = 0, so
			// local (100,0) maps to (210,20).
			double a = (p2.X - p1.X) * .01;
			double c = (p2.Y - p1.Y) * .01;
			double d = (p3.X - p1.X) * .01;
			double f = (p3.Y - p1.Y) * .01;
			double n = p1.X;
			double p = p1.Y;
			transform.Matrix = new Matrix(a, c, d, f, n, p);
			Rect r = new Rect(p1, p2);
			r.Union(p3);
			double iwidth = r.Width;
			double iheight = r.Height;
			// The scale runs before the matrix and grows the triangle by overlap: a width of 100
			// gives 101.5/100 = 1.015. A zero width or height gives scale 0, which flattens the
			// triangle.
			scale.ScaleX = (iwidth > 0 ? (iwidth + overlap) / iwidth : (0));
			scale.ScaleY = (iheight > 0 ? (iheight + overlap) / iheight : (0));
		}
	}
}
