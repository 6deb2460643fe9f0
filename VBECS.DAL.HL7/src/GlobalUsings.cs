// StrRes is a namespace of renrelio.vbecs.Common that the data layer names from renrelio.vbecs.DAL.HL7AL
global using StrRes = renrelio.vbecs.Common.StrRes;
