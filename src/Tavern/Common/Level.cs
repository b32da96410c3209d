namespace Tavern.Common
{
    public static class Level
    {
        /// <summary>
        /// Tables open at a tavern grade. Two leave a chair for each hero and the mobs up to grade 2;
        /// later grades add one each, for the new heroes and the rival copy.
        /// </summary>
        public static int TableNum(int grade)
        {
            return grade + 1;
        }
    }
}
