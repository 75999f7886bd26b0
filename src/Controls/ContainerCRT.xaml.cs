using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Caldafen.Bigbox.Controls
{
	/// <summary>
	/// Shows its children on a curved screen, like the face of a CRT tube. The children are laid
	/// out flat at the control's size and drawn on a mesh whose edges stay on the control's bounds
	/// while its centre bulges toward the viewer as Curvature grows; 0 shows them flat.
	/// </summary>
	[ContentProperty("Children")]
	public partial class ContainerCRT : UserControl
	{
		private const int SEGMENTS = 24;
		private const double FIELD_OF_VIEW = 45.0;

		public static readonly DependencyPropertyKey ChildrenProperty = DependencyProperty.RegisterReadOnly("Children", typeof(UIElementCollection), typeof(ContainerCRT), new PropertyMetadata());
		public static readonly DependencyProperty CurvatureProperty = DependencyProperty.Register("Curvature", typeof(double), typeof(ContainerCRT),
			new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None, OnCurvaturePropertyChanged));

		public ContainerCRT()
		{
			InitializeComponent();
			Children = parentControl.Children;
			SizeChanged += (o, e) => BuildScreen();
		}

		public UIElementCollection Children
		{
			get { return (UIElementCollection)GetValue(ChildrenProperty.DependencyProperty); }
			private set { SetValue(ChildrenProperty, value); }
		}

		public double Curvature
		{
			get { return (double)GetValue(CurvatureProperty); }
			set { SetValue(CurvatureProperty, value); }
		}

		private static void OnCurvaturePropertyChanged(DependencyObject dobj, DependencyPropertyChangedEventArgs eventArgs)
		{
			((ContainerCRT)dobj).BuildScreen();
		}

		/// <summary>
		/// The camera sits where a flat screen at z = 0 fills the view exactly. Each point's depth
		/// is (1 - x²)(1 - y²) of the centre's, over the screen's -1..1 spans, and the centre's
		/// depth c / (1 + c) of the camera distance, so it grows with Curvature and never reaches
		/// the camera.
		/// </summary>
		private void BuildScreen()
		{
			double width = ActualWidth;
			double height = ActualHeight;
			if (width <= 0 || height <= 0)
			{
				return;
			}

			parentControl.Width = width;
			parentControl.Height = height;

			double distance = (width / 2.0) / Math.Tan(FIELD_OF_VIEW * Math.PI / 360.0);
			camera.Position = new Point3D(0, 0, distance);

			double curvature = Math.Max(0.0, Curvature);
			double depth = distance * curvature / (1.0 + curvature);

			MeshGeometry3D mesh = new MeshGeometry3D();
			for (int row = 0; row <= SEGMENTS; row++)
			{
				double v = (double)row / SEGMENTS;
				double ny = 1.0 - 2.0 * v;
				for (int col = 0; col <= SEGMENTS; col++)
				{
					double u = (double)col / SEGMENTS;
					double nx = 2.0 * u - 1.0;
					double z = depth * (1.0 - nx * nx) * (1.0 - ny * ny);
					mesh.Positions.Add(new Point3D(nx * width / 2.0, ny * height / 2.0, z));
					mesh.TextureCoordinates.Add(new Point(u, v));
				}
			}
			for (int row = 0; row < SEGMENTS; row++)
			{
				for (int col = 0; col < SEGMENTS; col++)
				{
					int topLeft = row * (SEGMENTS + 1) + col;
					int bottomLeft = topLeft + SEGMENTS + 1;
					mesh.TriangleIndices.Add(topLeft);
					mesh.TriangleIndices.Add(bottomLeft);
					mesh.TriangleIndices.Add(topLeft + 1);
					mesh.TriangleIndices.Add(topLeft + 1);
					mesh.TriangleIndices.Add(bottomLeft);
					mesh.TriangleIndices.Add(bottomLeft + 1);
				}
			}
			screen.Geometry = mesh;
		}
	}
}
