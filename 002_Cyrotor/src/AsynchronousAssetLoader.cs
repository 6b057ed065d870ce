/*
 * Loads one asset of type T asynchronously from an ordered list of candidate paths. Whenever a
 * finished load yields nothing castable to T, it falls back to the next path. Start requests the
 * first path, and callers then poll IsDone, which moves through the list and stores the first
 * non-null result in Asset. RestartIFN restarts only when the requested paths differ from those
 * already in progress, and AbortASAP ends the fallback at the next failed load.
 */
using System;
using System.Collections.Generic;

using Cyrotor;

using UnityEngine;

public class AsynchronousAssetLoader<T> where T : UnityEngine.Object
{
	private List<string>      assetPaths;

	/// <summary>
	/// Index of the path being loaded; -1 after Clear, 0 once Start has queued at least one path.
	/// </summary>
	private int               currentLoadingAssetIndex;
	private ResourceRequest currentLoadingOperation;
	private T                 loadedAsset;

	private bool              abortASAP;
	private bool			  inLoadingOperation;

	public AsynchronousAssetLoader()
	{
		assetPaths          = new List<string>();
	}

	public List<string> AssetPath
	{
		get
		{
			return assetPaths;
		}
	}

	public T Asset
	{
		get
		{
			return loadedAsset; 
		}
	}

	public bool InLoadingOperation
	{
		get
		{
			return inLoadingOperation;
		}
	}
	
	/// <summary>
	/// Returns true when an asset is held or nothing is pending, which includes every path failing
	/// or none being given. Otherwise it checks the pending request and, on a null result, requests
	/// the next path and checks again at once, looping at most ten times per call before logging a
	/// warning and returning false.
	/// </summary>
	public bool IsDone
	{
		get
		{
			if(loadedAsset != null) return true;
			
			if(currentLoadingOperation != null)
			{
				bool loadHasFinished = true;
				
				int loopCount = 0;
				int loopCountMax = 10;
				while(loadHasFinished && (loopCount < loopCountMax) )
				{
					loopCount ++;
					
					loadHasFinished = false;
					
					if(currentLoadingOperation.IsDone)
					{
						loadedAsset = currentLoadingOperation.Asset as T;
						currentLoadingOperation = null;

						if(loadedAsset == null)
						{
							if(abortASAP)
							{
								inLoadingOperation = false;
								return true;
							}

							// Load next asset
							currentLoadingAssetIndex ++;
							if(currentLoadingAssetIndex < assetPaths.Count)
							{
								currentLoadingOperation = ResourceManager.LoadAsync(assetPaths[currentLoadingAssetIndex]);
								loadHasFinished = true;
							}
							else
							{
								inLoadingOperation = false;
								return true;
							}
						}
						else
						{
							inLoadingOperation = false;
							return true;
						}
					}
				}

				if(loopCount >= loopCountMax)
				{
					Diagnostics.LogWarning("Infinite Loop detected.");
				}
				
				return false;
			}
			return true;
		}
	}

	public void AbortASAP()
	{
		abortASAP = true;
	}

	public void Clear()
	{
		assetPaths.Clear();
		currentLoadingAssetIndex = -1;
		loadedAsset = null;
		abortASAP = false;

		currentLoadingOperation = null;
	}

	public bool RestartIFN(string prefabName)
	{
		if(!abortASAP && currentLoadingAssetIndex == 0 && assetPaths.Count > 0 && assetPaths[0] == prefabName)
		{
			return false;
		}

		Start(prefabName);
		return true;
	}
	
	public bool RestartIFN(List<string> prefabNames)
	{
		// Skips the restart when the paths up to and including the current index match, even if
		// later entries differ. Example: at current index 1, loaded paths [a, b, c] and requested
		// [a, b, x] compare only a and b, so it returns false.
		if(!abortASAP && prefabNames.Count > 0 && currentLoadingAssetIndex < prefabNames.Count)
		{
			bool isTheSameAssetPath = true;
			int count = currentLoadingAssetIndex+1 < assetPaths.Count ? currentLoadingAssetIndex+1 : assetPaths.Count;
			for(int i=0 ; i<count ; i++)
			{
				if(assetPaths[i] != prefabNames[i])
				{
					isTheSameAssetPath = false;
					break;
				}
			}

			
			if(isTheSameAssetPath)
			{
				return false;
			}
		}
		
		Start(prefabNames);
		return true;
	}

	public void Start(string prefabName)
	{
		Clear();
		
		assetPaths.Add(prefabName);
		
		// Load first asset
		currentLoadingAssetIndex = 0;
		currentLoadingOperation = ResourceManager.LoadAsync(assetPaths[currentLoadingAssetIndex]);

		inLoadingOperation = true;
	}
	
	public void Start(List<string> prefabNames)
	{
		Clear();
		
		int countPrefab = prefabNames.Count;
		
		// List all prefabs
		for(int i=0 ; i<countPrefab ; i++)
		{
			assetPaths.Add(prefabNames[i]);
		}
		
		// Load first asset
		if(countPrefab > 0)
		{
			currentLoadingAssetIndex = 0;
			currentLoadingOperation = ResourceManager.LoadAsync(assetPaths[currentLoadingAssetIndex]);
			inLoadingOperation = true;
		}
	}
}
