/*
 * Holds details of one installed content item and loads its preview picture from the item's folder
 * when constructed. LoadPNG returns null when the file does not exist, leaving PreviewImage null.
 */
using System.Collections.Generic;
using UnityEngine;

public class UGCContentData
{
	#region Public Properties
	public UGCContentData(bool ret2, ulong sizeOnDisk, string folder, uint punTimeStamp)
	{
		this.ret2 = ret2;
		this.sizeOnDisk = sizeOnDisk;
		this.folder = folder;
		this.punTimeStamp = punTimeStamp;

		try
		{
			PreviewImage = LoadPNG(folder + "/PreviewImage.png");
		}
		catch (System.Exception ex)
		{
			throw ex;
		}
	}

	public Texture2D PreviewImage { get; set; }

	public List<string> Scenes { get; internal set; }

	#endregion

	public static  Texture2D LoadPNG(string filePath)
	{

		Texture2D tex = null;
		byte[] fileData;

		if (System.IO.File.Exists(filePath))
		{
			fileData = System.IO.File.ReadAllBytes(filePath);
			// The 2 by 2 size is only a placeholder, because LoadImage resizes the texture to the
			// image it decodes.
			tex = new Texture2D(2, 2);
			tex.LoadImage(fileData); //..this will auto-resize the texture dimensions.
		}
		return tex;
	}

	#region Private Fields
	private bool ret2;
	private ulong sizeOnDisk;
	private string folder;
	private uint punTimeStamp;
	#endregion
}
