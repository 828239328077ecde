using System.Collections.Generic;
using System;
using System.Linq;

namespace Quavinix.MatchThreeGame.Monte{
    /// <summary>
    /// Process-wide store of named counters: flat long arrays with recorded dimensions, and
    /// separate long-to-long maps. The two kinds are created, deleted and printed through separate
    /// methods.
    /// </summary>
    public class Record{

        /// <summary>
        /// Private so that instances come only through Inst.
        /// </summary>
        private Record(){
            _records = new Dictionary<string, long[]>();
            _recordDimensions = new Dictionary<string, int[]>();
            _recordDimensionSizes = new Dictionary<string, int[]>();
            _mapRecords = new Dictionary<string, Dictionary<long, long>>();
        }
        
        #region members
        private static Record _inst;
        private Dictionary<string, long[]> _records;
        private Dictionary<string, int[]> _recordDimensions;
        private Dictionary<string, int[]> _recordDimensionSizes;
        private Dictionary<string, Dictionary<long, long>> _mapRecords;
        #endregion members
 
        #region properties
        public static Record Inst
        {
            get
            {
                if(_inst == null){
                    _inst = new Record();
                }
                return _inst;
            }
        }
        #endregion properties

        #region methods
        public int numDimensions(string recordName){
            return _recordDimensions[recordName].Length;
        }
        
        /// <summary>
        /// Coordinates are not checked against the dimensions. Dims [3,4] give sizes [4,1], so
        /// coords [2,1] map to 9. A coord past its dimension lands in another cell or past the
        /// array, and missing trailing coords count as 0.
        /// </summary>
        private int findIdx(string name, int[] coords){
            int idx = 0;
            int[] dimSizes = _recordDimensionSizes[name];
            
            for(int i = 0; i < coords.Length; i++){
                idx += coords[i]*dimSizes[i]; 
            }
            return idx;    
        }
        
        
        /// <summary>
        /// Throws on a name already used by an array record; map names are not checked here. Null
        /// dimensions give a single cell, and any zero dimension gives an empty array.
        /// </summary>
        public void InitRecord(string name, int[] dimensions = null){
            if(_records.ContainsKey(name)){
                throw new System.Exception("MCRecord.InitRecord(string, int[]): " + name + "already exists");
            }
            
            // we always need at least one dimension
            int size = 1;
            
            // add up the dimensions and create the record
            if(dimensions != null){
                foreach(int dim in dimensions){
                    size *= dim;
                }  
            }
            // default to 1 dimension
            else{
                dimensions = new int[]{1};    
            }
            
            // The array starts zero-filled, so counters begin at 0.
            _records.Add(name, new long[size]);
            _recordDimensions.Add(name, dimensions);
           
            
            // create and store dimension size array
            // this array gives the number of elements per index in each dimension
            // rather than create a multidimensional array which makes all of our
            // load records code uglier, we will store a single dimensional array
            // whose size is the product of the dimensions of our initial array
            // and implement a method to find the location of any given dimesional
            // coord in this array.  For instance, for a 1d array of size n,
            // elements will be stored at [0],...,[n-1] and we don't need any fancy
            // stuff.  But for a 2d array of dimensions n x m, element array[i, j] 
            // is stored at index array[i*m + j] and array[i] is stored at index
            // array[i*m], while for a 3d array of size n x m x l, the element
            // array[i, j, k] is stored at array[i*m*l + j*l + k].  The dimensionSize array
            // stores the number of elements per index in each dimension, that is, for example,
            // for an array of size n x m x l dimensions sizes would be [m*l, l, 1]
            
            int[] dimensionSizes = new int[dimensions.Length];
            // Each size is the product of the later dimensions, e.g. [2,3,4] gives [12,4,1].
            for(int i = 0; i < dimensions.Length; i++){
                int elemsPerIdx = 1;  
                for(int j = i + 1; j < dimensions.Length; j++){
                    elemsPerIdx *= dimensions[j];
                }
                dimensionSizes[i] = elemsPerIdx;
            }
            
            _recordDimensionSizes.Add(name, dimensionSizes);
            
        }
        
        // use 1 dimensional int array
        public void InitRecord(string name, int size){
            InitRecord(name, new int[]{size});
        }
     
        public void InitMapRecord(string name){
            // Dictionary.Add throws if a map with this name already exists.
            _mapRecords.Add(name, new Dictionary<long, long>());
        }

        
        public bool RecordExists(string name){
            // True for a name of either kind.
            return _records.ContainsKey(name) || _mapRecords.ContainsKey(name);
        }
        
        // for multidimensional records, coords array = null or
        // coords.Length = _records[name].Length?
        public void IncrRecord(string name, int value = 1, int[] coords = null){
            // Null coords address cell 0, the whole counter for a single-cell record.
            int idx = coords == null ? 0 : findIdx(name, coords);
            _records[name][idx] += value;
        }
        
        //note this is a shortcut for one demensional counters.
        public void IncrRecord(string name, int value, int coord){
            _records[name][coord] += value;    
        }
        
        public void IncrMapRecord(string name, long key, long value = 1) 
        {
            // A missing key starts at 0, so the first increment creates it.
            if (!_mapRecords[name].ContainsKey(key))
            {
                _mapRecords[name][key] = 0;
            }
            _mapRecords[name][key] += value;
        }
        
        // for multidimensional records, coords array = null or
        // coords.Length = _records[name].Length?
        public void SetRecord(string name, int value, int[] coords = null){
            int idx = coords == null ? 0 : findIdx(name, coords);
            _records[name][idx] = value;
        }
        
        //note this is a shortcut for one demensional counters.
        public void SetRecord(string name, int value, int coord = 0){
           _records[name][coord] = value;    
        }
        
        //for multidimensional records
        public long getRecord(string name, int[] coords = null){
            int idx = coords == null ? 0 : findIdx(name, coords);
            return _records[name][idx];
        }
        
        //for the common case of a one dimensional array
        public long getRecord(string name, int coord){
            return _records[name][coord];
        }
        
        public void SetMapRecord(string name, long key, long value) {
            _mapRecords[name][key] = value;
        }
        
        public long getMapRecord(string name, long key){
            // Throws KeyNotFoundException for an unseen key, unlike IncrMapRecord, which creates
            // it.
            return _mapRecords[name][key];
        }
        
        // clear the array for the parameter record,
        // so as to free up memory. Yeah, its not
        // a big deal, but I guess we don't want our
        // computer to type "Sure, I'll take you
        // one more day because our program wasn't
        // smart enough to delete my old records".
        // So, provide a way for the user to delete
        // their old frickin' records!
        public void Delete(string name){
            if(!_records.ContainsKey(name)){
                throw new System.Exception("MCRecord.Delete(string): " + name + "does not exist");
            }
            _records.Remove(name);
            _recordDimensions.Remove(name);
            _recordDimensionSizes.Remove(name);
        }
        
        public void DeleteMap(string name){
            if(!_mapRecords.ContainsKey(name)){
                throw new System.Exception("MCRecord.DeleteMap(string): " + name + "does not exist");
            }
            _mapRecords.Remove(name);
        }
        
        /// <summary>
        /// Empties all records but keeps the same instance.
        /// </summary>
        public void DeleteAll(){
            _records.Clear();
            _recordDimensions.Clear();
            _recordDimensionSizes.Clear();
            _mapRecords.Clear();
        }

        // prints out any record to fileHandle -- if this doesn't work
        // a custom record printer should be created as need be!
        public void PrintRecord(string recordName, 
                                int fileHandle, 
                                long divisor = 1, 
                                string title = null) {
            // Only 1-D and 2-D records are accepted. A 1-D record of size n prints n rows of one
            // value, and a non-1 divisor prints each value as a double quotient.
            if(!_records.ContainsKey(recordName)){
                throw new System.Exception("MCRecord.PrintRecord(string, int): " + recordName + " does not exist");
            }
            
            if(numDimensions(recordName) > 2){
                throw new System.Exception("In MCRecord.PrintRecord(string, int): " + recordName + "has " + numDimensions(recordName) + " You need to write a custom printer for it");
            }
            
            Logger.Inst.Write((title == null ? recordName : title) + ":", -2);
            
            int rows = _recordDimensions[recordName][0];
            int cols = ((_recordDimensions[recordName].Length) > 1 ? _recordDimensions[recordName][1] : 1);
            int[] coords = new int [_recordDimensions[recordName].Length];
            
            // this will work out so there's a blank line after one dimensional
            // and two dimensional records, and a tab preceding 1d records
            // and a new line preceding 2d records
            if(rows > 1 || cols > 1){
               Logger.Inst.Write("\n", fileHandle);
            }
            else{
                Logger.Inst.Write("\t", fileHandle);
            }
            
            for(int i = 0; i < rows; i++){
                for(int j = 0; j < cols; j++){
                    coords[0] = i; // if 1 dimensional, coords is just a one long, coords[0] = i;  if 2 dimensional text file looks worse
                    
                    // if 2 dimensional
                    if(coords.Length > 1){
                        coords[1] = j;   
                    }
                    if(divisor != 1){
                        double val = (double)getRecord(recordName, coords)/(double)divisor;
                        Logger.Inst.Write(val + "\t", fileHandle);
                    }
                    
                    else{
                        Logger.Inst.Write(getRecord(recordName, coords) + "\t", fileHandle);
                    }
                    
                }
                
                // so if this is a 2 dimensional its a new row, otherwise its just the end of the first row
                Logger.Inst.Write("\n", fileHandle); 
            }
            if(rows > 1 || cols > 1){
               Logger.Inst.Write("\n", fileHandle);
            }
        }
        
        
        // prints key value pairs
        public void PrintMapRecord(string recordName, 
                                   int fileHandle, 
                                   long divisor = 1, 
                                   string title = null) {
            if(!_mapRecords.ContainsKey(recordName)){
                throw new System.Exception("MCRecord.PrintMapRecord(string, int): " + recordName + "does not exist");
            }
            
            Logger.Inst.Write((title == null ? recordName : title) + ":\n", -2);
            
            // Keys are printed in ascending order.
            List<long> keyList = _mapRecords[recordName].Keys.ToList<long>();
            keyList.Sort();
            
            foreach(long key in keyList){
                if(divisor != 1){
                    double val = ((double)_mapRecords[recordName][key])/ (double)divisor;
                    Logger.Inst.Write(key + "\t" + val + "\n", fileHandle);
                }
                
                else{
                        Logger.Inst.Write(key + "\t" + _mapRecords[recordName][key] + "\n", fileHandle);
                }
            }
            Logger.Inst.Write("\n", fileHandle);
        }

        /// <summary>
        /// Keys become string property names. A divisor of 1 keeps the long counts, anything else
        /// stores double quotients.
        /// </summary>
        public Newtonsoft.Json.Linq.JObject getMapRecordAsJObject(string recordName, int divisor = 1)
        {
            Newtonsoft.Json.Linq.JObject result = new Newtonsoft.Json.Linq.JObject();
            if (!_mapRecords.ContainsKey(recordName))
            {
                throw new System.Exception("MCRecord.PrintMapRecord(string, int): " + recordName + "does not exist");
            }
           
            List<long> keyList = _mapRecords[recordName].Keys.ToList<long>();
            keyList.Sort();

            foreach (long key in keyList)
            {
                if (divisor == 1)
                {
                    result.Add(key.ToString(), _mapRecords[recordName][key]);
                }
                else
                {
                    double val = ((double)_mapRecords[recordName][key]) / (double)divisor;
                    result.Add(key.ToString(), val);
                }
            }
            return result;
        }

        // creates a histogram from a map record
        // parameters:
        // mapRecordName - name of the map record
        // upperBounds - a long of exclusive upper bounds to
        // create buckets.  i.e. upperBounds[0] = 50,
        // includes all keys from 0 to 49 inclusive
        public void PrintHistogram(string mapRecordName, long[] upperBounds, int fileHandle){
            if(!_mapRecords.ContainsKey(mapRecordName)){
                throw new System.Exception("MCRecord.PrintHistogram(string, int):  The map, " + mapRecordName + ", does not exist");
            }
            
            Logger.Inst.Write("\nRecord: " + mapRecordName + ":\n\n", -2);
         
            long[] aggregateData = new long[upperBounds.Length+1];
           
            List<long> keyList = _mapRecords[mapRecordName].Keys.ToList<long>();
            keyList.Sort();
            
            int bucket = 0;
           
            for(int i = 0; i < keyList.Count; i++){
                // Keys are sorted, so the bucket only moves forward and each key is placed in a
                // single pass.
                while(bucket < upperBounds.Length && keyList[i] >= upperBounds[bucket]){
                    bucket++;
                }
                aggregateData[bucket] += _mapRecords[mapRecordName][keyList[i]];
            }   
            
            for(int j = 0; j < aggregateData.Length; j++){
                string lowerBound = j == 0 ? "0" : (upperBounds[j-1]).ToString();
                string upperBound = j == aggregateData.Length - 1 ? (upperBounds[j-1]).ToString() + "+" : upperBounds[j].ToString();
                Logger.Inst.Write(lowerBound + " - " + upperBound + "\t" +  
                                  aggregateData[j] + "\n", fileHandle);
            }
            Logger.Inst.Write("\n", fileHandle);
        }

        /// <summary>
        /// Weighted mean of keys with counts as weights, e.g. {2:3, 4:1} gives (6+4)/4 = 2.5. An
        /// empty map or a zero total count gives NaN.
        /// </summary>
        public double GetMapEV(string mapRecordName)
        {
            if (!_mapRecords.ContainsKey(mapRecordName))
            {
                throw new System.Exception("MCRecord.GetMapEV(string):  The map, " + mapRecordName + ", does not exist");
            }

            long numRunners = 0;
            double expVal = 0;
            foreach (var keyPair in _mapRecords[mapRecordName])
            {
                numRunners += keyPair.Value;
                expVal += keyPair.Key * keyPair.Value;
            }
            expVal /= numRunners;
            return expVal;
        }

        public void PrintMapEV(string mapRecordName, int fileHandle)
        {
            double ev = GetMapEV(mapRecordName);
            Logger.Inst.Write(mapRecordName + " EV: " + ev, fileHandle);
        }


        /// <summary>
        /// Population variance, divided by the total count. For {2:3, 4:1}: (0.25*3 + 2.25*1)/4 =
        /// 0.75.
        /// </summary>
        public double GetMapVar(string mapRecordName)
        {
            if (!_mapRecords.ContainsKey(mapRecordName))
            {
                throw new System.Exception("MCRecord.GetMapStdDev(string):  The map, " + mapRecordName + ", does not exist");
            }

            long numRunners = 0;
            double expVal = GetMapEV(mapRecordName);
            double var = 0;
            foreach (var keyPair in _mapRecords[mapRecordName])
            {
                numRunners += keyPair.Value;
                var += Math.Pow(keyPair.Key - expVal, 2) * keyPair.Value;
            }
            var /= numRunners;
            return var;
        }

        public void PrintMapVar(string mapRecordName, int fileHandle)
        {
            double var = GetMapVar(mapRecordName);
            Logger.Inst.Write(mapRecordName + " Var: " + var, fileHandle);
        }
        #endregion methods
    }
}
