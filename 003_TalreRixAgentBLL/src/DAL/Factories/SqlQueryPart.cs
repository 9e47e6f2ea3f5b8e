/*
 * Carries a SQL text fragment together with its parameters, kept in two parallel lists, ready to
 * be attached to an IDbCommand. AddParameter gives each name an "@" prefix and converts enums to
 * text, and the CreateWhere helpers build equality conditions joined by AND.
 */
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace TalreRix.AgentBLL.DAL.Factories
{
    public class SqlQueryPart
    {
        public string Text;
        /// <summary>
        /// The same index in both lists is one parameter, and AddParameter keeps the lists in step.
        /// </summary>
        private List<string> ParameterNames;
        private List<object> ParameterValues;

        public SqlQueryPart(string queryText)
            : this()
        {
            Text = queryText;
        }

        public SqlQueryPart()
        {
            ParameterNames = new List<string>();
            ParameterValues = new List<object>();
            Text = string.Empty;
        }

        public void AddParameter(string name, object value)
        {
            if (!name.StartsWith("@"))
                name = "@" + name;
            ParameterNames.Add(name);
            // Enums are stored as their SQL text from BaseDbFactory.EnumToSqlString rather than as
            // their numeric value.
            if (value is System.Enum)
                value = BaseDbFactory.EnumToSqlString((System.Enum)value);
            ParameterValues.Add(value);
        }

        public static SqlQueryPart CreateWhere(Dictionary<string, object> properties)
        {
            var result = new SqlQueryPart();

            var builder = new StringBuilder();
            foreach (var item in properties)
            {
                string parameterName = GetParameterName(item.Key);
                builder.AppendFormat("{0} = @{1} AND ", item.Key, parameterName);
                result.AddParameter(parameterName, item.Value);
            }
            // Drops the separator left after the last entry.
            builder.Remove(builder.Length - " AND ".Length, " AND ".Length);
            result.Text = builder.ToString();

            return result;
        }

        public void ApplyParametersToCmd(IDbCommand command)
        {
            for (int i = 0; i < ParameterNames.Count; i++)
            {
                IDbDataParameter parameter = command.CreateParameter();
                parameter.ParameterName = ParameterNames[i];
                // Null values are sent as DBNull.
                parameter.Value = ParameterValues[i] ?? System.DBNull.Value;
                command.Parameters.Add(parameter);
            }
        }

        /// <summary>
        /// Names already carry "@" and enum values are already text, so adding them again leaves
        /// them unchanged; duplicate names are not checked.
        /// </summary>
        public void CopyParametersTo(SqlQueryPart queryPart)
        {
            for (int i = 0; i < ParameterNames.Count; i++)
            {
                queryPart.AddParameter(ParameterNames[i], ParameterValues[i]);
            }
        }

        public static string GetParameterName(string fieldName)
        {
            return fieldName.Replace('.', '_');
        }

        /// <summary>
        /// Unlike the dictionary overload, this name is not passed through GetParameterName, so it
        /// is used unchanged as both column and parameter name.
        /// </summary>
        public static SqlQueryPart CreateWhere(string parameterName, object parameterValue)
        {
            var sqlCondition = new SqlQueryPart(string.Format("{0} = @{0}", parameterName));
            sqlCondition.AddParameter(parameterName, parameterValue);
            return sqlCondition;
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
