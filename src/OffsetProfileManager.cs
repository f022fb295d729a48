/*
 * Loads and saves offset profiles as pretty-printed JSON under dataPath/AppearanceOffsets/, one
 * file per index, named atl_offsets_ followed by the index with no extension.
 */
using System;
using System.IO;
using UnityEngine;

namespace Galmenix.AppearanceOffsets
{
    public class OffsetProfileManager
    {
        static string filePrefix = "atl_offsets_";
        public OffsetFile offsetFile;
        private string savePath = string.Empty;
        public OffsetProfileManager(string dataPath)
        {
            savePath = dataPath+"/AppearanceOffsets/";
        }
        /// <summary>
        /// For index 3 the path ends in AppearanceOffsets/atl_offsets_3. A missing file returns the
        /// defaults without logging; any read or parse exception logs two warnings and also returns
        /// defaults, so a struct is always returned.
        /// </summary>
        public BodyOffsetStruct LoadOffsets(int index)
        {
            string fileName = filePrefix+index.ToString();
            string fullPath = savePath + fileName;
            try
            {
                if(!File.Exists(fullPath))
                {
                    return(HelperFunctions.DefaultOffsetStruct());
                }
                offsetFile = JsonUtility.FromJson<OffsetFile>(File.ReadAllText(fullPath));
                return(HelperFunctions.OffsetFileToStruct(offsetFile));
            }
            catch(Exception e)
            {
                Mod.Log.LogWarning("Could not load offset file properly. Either save a new file or fix the formatting and reload your character \nUsing default values...");
                Mod.Log.LogWarning(e.ToString());
                return HelperFunctions.DefaultOffsetStruct();
            }
            
        }
        /// <summary>
        /// The file index comes from ProfileDataManager._current.SelectedFileIndex rather than a
        /// parameter, and IO exceptions here are not caught.
        /// </summary>
        public void SaveOffsets(BodyOffsetStruct oStruct)
        {
            if(!Directory.Exists(savePath)) Directory.CreateDirectory(savePath);
            offsetFile = HelperFunctions.StructToOffsetFile(oStruct);
            var json = JsonUtility.ToJson(offsetFile, true);
            File.WriteAllText(savePath+filePrefix+ProfileDataManager._current.SelectedFileIndex.ToString(), json);
        }
    }
}
