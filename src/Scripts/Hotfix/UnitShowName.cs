/*
 * Reads the four optional display labels of a unit from LitJson data into a new UnitShowName. An
 * absent key leaves that label null, and a value that fails the string cast logs the error and
 * makes the whole result null. UnitItemMoton.ClassCenterName shows levelUnitList in place of the
 * unit name when that label is non-empty.
 */
using System;
using LitJson;

namespace Scripts.Hotfix
{
    public class UnitShowName
    {
        public string levelUnitList;
        public string homework;
        public string task;
        public string mistakeBook;
        
        public static UnitShowName TryParse(JsonData jsonData)
        {
            try
            {
                var result = new UnitShowName();
                if (jsonData.ContainsKey("levelUnitList")) result.levelUnitList = (string) jsonData["levelUnitList"];
                if (jsonData.ContainsKey("homework")) result.homework = (string) jsonData["homework"];
                if (jsonData.ContainsKey("task")) result.task = (string) jsonData["task"];
                if (jsonData.ContainsKey("mistakeBook")) result.mistakeBook = (string) jsonData["mistakeBook"];

                return result;
            }
            catch (Exception e)
            {
                HotLog.Error("UnitShowName TryParse error : " + e.Message);
                return null;
            }
        }
    }
}
