/*
 * Holds the screen's fixed dimensions, density and phone flag; the tablet flag and the landscape
 * size are derived from them on each read.
 */
using System;

namespace FXCore
{
	public struct FormFactor
	{
		public readonly int width;
		public readonly int height;
		public readonly bool isPhone;
		public readonly double pixelDesity;

		public bool isTablet{
			get {
				return !this.isPhone;
			}
		}
			
		public FormFactor(int width, int height, double pixelDesity, bool isPhone)
		{
			this.width = width;
			this.height = height;
			this.pixelDesity = pixelDesity;
			this.isPhone = isPhone;
		}   
		
		public Size landscapeSize {
			get {
				// The longer side becomes the width, so 1080 by 1920 yields 1920 by 1080.
				return new Size(Math.Max(width, height), Math.Min(width, height));
			}
		}
	}
}
