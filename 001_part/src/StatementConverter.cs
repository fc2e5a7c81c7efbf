/*
 * Turns parsed script expressions and statements into VB-style source text through one result
 * stack, m_data.Results. Expression emitters pop a base object node and any argument lists pushed
 * above it. They resolve the member through reflection metadata, the base's script symbol
 * definition, or a script-defined class scope, then push one text node with its inferred type.
 * Statement emitters consume the same nodes but write an indented line through m_data.Writer.
 * Members of script-defined classes are routed to the procedure emitters, which also propagate
 * argument types into parameter symbols, and With blocks keep their object on m_withStack between
 * the begin and end calls.
 */
using System;
using System.Collections;
using System.Reflection;

/// <summary>
/// This class manages expressions.
/// </summary>
public class StatementConverter
{
	/// <summary>
	/// Page conversion state used by the emitters: symbol table, result node stack, output writer,
	/// current indent, and warning/error reporting.
	/// </summary>
	private PageConverter m_data;
	/// <summary>
	/// The context this converter was built from; m_data is its CodeContext as captured at
	/// construction.
	/// </summary>
	private TranslationContext m_globalASPData;

	// Stack to save with objects.
	private Stack m_withStack = null;

	/// <summary>
	/// CodeContext is read once here, so m_data keeps pointing at that object even if the context's
	/// CodeContext is later replaced.
	/// </summary>
	public StatementConverter(TranslationContext globalASPData)
	{
		m_globalASPData = globalASPData;
		m_data = globalASPData.CodeContext;
	}

	/// <summary>
	/// To convert a variable reference.
	/// The identifier "." stands for the object of the current With block.
	/// </summary>
	/// <param name="inExpr"></param>
	public void EmitVariable(ExprState inExpr)
	{
		// The With-dot token stands for the innermost With object: the pushed text is just "."
		// typed as that object. BeginWithBlock or WriteWithBlock must have pushed one first, since
		// Peek on a missing or empty stack throws.
		if( (int)inExpr.Kind == Parser.TokenWithdot )
		{
			ValueNode r = (ValueNode) m_withStack.Peek();
			m_data.Results.AddText( ".", r.GetTypeInfo() );
			return;
		}

		// An unknown name is declared on the spot with the default (variant) type and sealed, so
		// later lookups find the symbol instead of reaching this warning again; the name is
		// emitted unchanged.
		SymbolNode var = m_data.Symbols.Lookup( inExpr.Text );
		if( var == null )
		{
			var = m_data.Symbols.Declare( inExpr.Text );
			var.ResultType = TypeMappings.DefaultMapping;
			var.SetSealed( true );
			m_data.ReportWarning( ResourceLookup.GetFormattedString( "ErrUndefined_Variable", new object[] { inExpr.Text } ) );
			m_data.Results.AddText( inExpr.Text, TypeMappings.DefaultMapping );
			return;
		}

		// A call suffix is built only for parenthesised uses (IsResolved); its string form is
		// appended directly after the name below.
		object iArr = null;
		if( inExpr.IsResolved )
			iArr = m_data.Results.BuildCallSuffix();
		string result = "";
		if( iArr!=null )
		{
			// Request(...) with arguments becomes a QueryString.GetValues call, so the result is
			// typed as an object array rather than as the Request object.
			if( inExpr.Text.ToLower().Equals("request") && inExpr.IsResolved )
			{
				result = var.Name+".QueryString.GetValues";
				result += iArr;
				m_data.Results.AddText( result, new TypeReference("System.Object[]") );
				return;
			}
			// A variable already known to be an array is indexed directly and typed as a plain
			// reference.
			if( var.IsArrayKnown() )
			{
				result += m_data.ResolveSymbol(var)+iArr;
				m_data.Results.AddText( result, TypeMappings.ReferenceMapping );
				return;
			}
			// Indexing a non-array variable yields an element whose type comes from the container:
			// Application/Session state gives the custom mapping, an ADO recordset gives a field,
			// and a known COM class gives its mapped item type; otherwise the variable's own type
			// is kept. The recordset/COM test is not chained to the state test, so it can override
			// it.
			String strTypeName = var.ResultType.TypeName;
			TypeReference varType = var.ResultType;
			if( strTypeName != null )
			{
				if( ConversionHelpers.IsApplicationOrSessionState( strTypeName ) )
					varType = TypeMappings.CustomMapping;
				if( ConversionHelpers.IsAdoRecordsetType( strTypeName ) )
					varType = new TypeReference("Adodb.Field");
				else if( ConversionHelpers.IsKnownComClass( strTypeName ) )
					varType = new TypeReference( ConversionHelpers.MapFieldCollectionToObject( strTypeName ) );
			}
			m_data.Results.AddText( var.Name+iArr, varType );
			return;
		}

		// Plain, unindexed read: the variable is sealed, and a propagating symbol whose type
		// cannot be resolved is given the default type before its resolved name is read.
		var.SetSealed( true );
		if( var.Propagates && !var.CanResolve() )
			var.Update( TypeMappings.DefaultMapping );
		result += m_data.ResolveSymbol( var );
		// A symbol still untyped after resolution is given the default mapping so the pushed node
		// always carries a type.
		if( var.ResultType == null )
			var.ResultType = TypeMappings.DefaultMapping; //unknown type;

		m_data.Results.AddText( result, var.ResultType );
	}

	/// <summary>
	/// To convert a property identifier.
	/// </summary>
	/// <param name="inExpr"></param>
	public void EmitMemberReference(ExprState inExpr)
	{
		// propType stays null until a branch sets it and falls back to the default mapping at the
		// end, so every path that reaches the final AddText pushes a typed node.
		TypeReference propType = null;
		System.Collections.Stack		args = null;
		ValueNode c = null;
		int i = 0;

		// With parentheses, the argument lists come off the result stack as a Stack whose top is
		// the first list; i counts that list's nodes, e.g. x.Item(a, b) gives i = 2. Without
		// parentheses args and c stay null and i is 0.
		if( inExpr.IsResolved )
		{
			args = m_data.Results.DetachNodes();
			c = (ValueNode) args.Peek();
			ValueNode cTemp;
			for( cTemp=c; cTemp!=null; cTemp=cTemp.GetNext() )
				i++;
		}

		// 1. get the base data;
		ValueNode first = m_data.Results.PopNodes(1);
		// A base typed as a script-defined class (non-null SourceScope) is handed to
		// EmitProcedureInvocation with the argument stack still intact, because that method pops
		// the first list itself.
		TypeReference firstType = first.GetTypeInfo();
		if( firstType.SourceScope!=null )
		{
			this.EmitProcedureInvocation( first, inExpr, firstType.SourceScope, i, args );
			return;
		}

		// Poping the arguments.
		if( i > 0 )
			args.Pop();

		// From here c still points at the head of the first argument list, which is no longer on
		// args; each branch below walks it with GetNext.
		ReflectionLookup baseType = first.GetTypeInfo().Members;
		string methodDefine = first.GetText()+".";

		// Without reflection metadata the member is written verbatim as base.name and typed as the
		// default mapping.
		if( baseType == null )
		{
			propType = TypeMappings.DefaultMapping;
			methodDefine += inExpr.Text;
		}
		else
		{
			// 2. check if it's a variable(Field Property Method)
			FieldInfo fi = baseType.FindField( inExpr.Text );
			// Lookup order is field, then property, then method; a name found both as a field and
			// as a property is treated as a field.
			PropertyInfo pi = baseType.FindProperty( inExpr.Text );
			MethodInfo mi = null;
			if( fi!=null )
			{
				// It's a field. Convert field.
				methodDefine += fi.Name;
				// Field access always gets parentheses, so a field used without arguments is
				// written as Name().
				propType =  new TypeReference( fi.FieldType.FullName );
				methodDefine +="(";
				while( c!=null )
				{
					methodDefine +=  c.GetText();
					c=c.GetNext();
					if( c!=null )
						methodDefine += ", ";
				}
				methodDefine +=")";
			}
			else if( pi!=null )
			{
				// It's a property. Convert property.
				if( pi.CanRead )
				{
					// Can read: property.
					methodDefine += pi.Name;
					// Special collection types change the result type: cookie collections give an
					// HttpCookie, the static-objects collection the custom mapping, and the rest
					// an object array read through GetValues, e.g. Form("a") becomes
					// Form.GetValues("a").
					if( ConversionHelpers.IsSpecialCollectionType( pi.PropertyType.FullName ) )
					{
						if( ConversionHelpers.IsCookieCollectionType( pi.PropertyType.FullName ) )
							propType = new TypeReference("System.Web.HttpCookie");
						else if( ConversionHelpers.IsStaticObjectsCollection( pi.PropertyType.FullName ) )
							propType = TypeMappings.CustomMapping;
						else
						{
							propType = new TypeReference("System.Object[]");
							methodDefine +=".GetValues";
						}
					}
					else if( ConversionHelpers.IsKnownComClass( pi.PropertyType.FullName ) && i>0 )
					{
						// An indexed property of a known COM class yields that class's mapped item
						// type rather than the collection type.
						propType = new TypeReference( ConversionHelpers.MapFieldCollectionToObject( pi.PropertyType.FullName ) );
					}
					else if( ConversionHelpers.IsAdoRecordsetType( baseType.TypeName ) &&
						pi.Name.ToLower().Equals("activeconnection") )
						// The activeConnection of command is specail.
						propType = new TypeReference("ADODB.Connection");
					else
					{
						// An indexed property whose type has default members is typed by what
						// GetTypeReference on those members returns, when it returns a type;
						// otherwise the property type is kept.
						propType = new TypeReference( pi.PropertyType.FullName );
						if( i>0 && propType.Members!=null && propType.Members.HasDefaultMembers() )
						{
							TypeReference modifiedType = propType.Members.GetTypeReference();
							if( modifiedType != null )
								propType = modifiedType;
						}
					}

					// Readable properties are always written with parentheses here, even with no
					// arguments.
					methodDefine +="(";
					while( c!=null )
					{
						methodDefine +=  c.GetText();
						c=c.GetNext();
						if( c!=null )
							methodDefine += ", ";
					}
					methodDefine +=")";
				}
				else
				{
					// Can't read: method.
					mi = pi.GetGetMethod();
					// Arguments are coerced one by one to the getter's parameter types, with j
					// walking the parameter array in step with the argument list.
					methodDefine +=mi.Name;
					propType = new TypeReference( mi.ReturnType.FullName );

					ParameterInfo[] parameters = mi.GetParameters();
					methodDefine +="(";
					int j=0;
					while( c!=null )
					{
						methodDefine +=  ConversionHelpers.CoerceToTypeRef( c, new TypeReference( parameters[j].ParameterType.FullName ));
						j++;
						c=c.GetNext();
						if( c!=null )
							methodDefine += ", ";
					}

					methodDefine +=")";
				}
			}
			else
			{
				// 3. It's a method, need match all methods with same name and same parameter number.
				ArrayList entryPoints = baseType.FindMethods( inExpr.Text, i );
				// BestOverloadIndex picks one of the candidates returned for this name and
				// argument count by looking at the argument nodes.
				if( entryPoints!=null )
				{
					if( c!=null )
					{
						int nIndex = ConversionHelpers.BestOverloadIndex( c, entryPoints );
						mi = (MethodInfo)entryPoints[nIndex];
						methodDefine += mi.Name;

						// Convert createObject with value.
						bool isCO = false;
						string coObject = null;
						// The Server.CreateObject test compares the whole text built so far,
						// lowercased, so it only matches when the base text is exactly Server in
						// any casing: "Server.CreateObject" lowercases to "server.createobject".
						if( methodDefine.ToLower().Equals("server.createobject") )
						{
							isCO = true;
							// Only a flagged first argument is used as a class name: a
							// browser-capabilities identifier maps to Request.Browser, any other
							// becomes an object creation expression typed as that class. An
							// unflagged argument falls through to an ordinary method call typed by
							// the method's return type.
							if( c.IsFlagged )
							{
								coObject = c.GetUnquotedText();
								m_data.Writer.RegisterLowerName( coObject );

								if( ConversionHelpers.IsBrowserTypeProgId( coObject ) )
								{
									methodDefine = "Request.Browser";
									propType = new TypeReference( "System.Web.HttpBrowserCapabilities" );
									m_data.Results.AddText( methodDefine, propType );
									return;
								}
								else
								{
									propType = new TypeReference( coObject );
									methodDefine = ConversionHelpers.BuildCreateObjectExpression( propType );
									m_data.Results.AddText( methodDefine, propType );
									return;
								}
							}
							else
								isCO = false;
						}

						propType = new TypeReference( mi.ReturnType.FullName );
						if( isCO )
							//Handle special createobject
							propType = new TypeReference( coObject );

						ParameterInfo[] parameters = mi.GetParameters();
						methodDefine +="(";
						int j=0;
						while( c!=null )
						{
							methodDefine +=  ConversionHelpers.CoerceToTypeRef( c, new TypeReference( parameters[j].ParameterType.FullName ));
							j++;
							c=c.GetNext();
							if( c!=null )
								methodDefine += ", ";
						}

						methodDefine +=")";
					}
					else
					{
						// With no argument nodes the member is written as name() in its source
						// spelling, and the type is left for the default below.
						methodDefine += inExpr.Text+"()";
					}
				}
				else if( firstType!=null && firstType.IsArray && inExpr.Text.ToLower().Equals("count") )
				{
					// We need dynamic check if it's Array.
					methodDefine = first.GetText();
					// Only when no method matched does Count on an array base become .Length typed
					// Int32, e.g. arr.Count becomes arr.Length.
					methodDefine +=".Length";
					m_data.Results.AddText( methodDefine, TypeMappings.Int32Mapping );
					return;
				}
			}
		}

		if( propType == null )
			propType = TypeMappings.DefaultMapping;//default to variant

		m_data.Results.AddText( methodDefine, propType );
	}

	/// <summary>
	/// Member access in expression context. Compared with EmitMemberReference it also renames
	/// browser-capability and XML members, maps key to Keys on special collections, reads a second
	/// index list for special-collection properties, adds parentheses only when there are
	/// arguments, and types argument-free method calls by their return type.
	/// </summary>
	public void EmitMemberAccess(ExprState inExpr)
	{
		TypeReference res = null;
		System.Collections.Stack		args = null;
		ValueNode c = null;
		int i = 0;

		if( inExpr.IsResolved )
		{
			args = m_data.Results.DetachNodes();
			c = (ValueNode) args.Peek();
			ValueNode cTemp;
			for( cTemp=c; cTemp!=null; cTemp=cTemp.GetNext() )
				i++;
		}

		// 1. get the base data;
		ValueNode first = m_data.Results.PopNodes(1);
		TypeReference firstType = first.GetTypeInfo();
		// Script-defined classes take the same EmitProcedureInvocation route as in
		// EmitMemberReference, before the first list is popped.
		if( firstType.SourceScope!=null )
		{
			this.EmitProcedureInvocation( first, inExpr, firstType.SourceScope, i, args );
			return;
		}
		ReflectionLookup baseType = first.GetTypeInfo().Members;

		string methodDefine = first.GetText()+".";

		// Poping the arguments.
		if( i > 0 )
			args.Pop();

		if( baseType == null )
		{
			// When the base has no metadata, Count on an array is checked here already, since no
			// method lookup can run.
			if( firstType!=null && firstType.IsArray && inExpr.Text.ToLower().Equals("count") )
			{
				// We need dynamic check if it's Array.
				methodDefine = first.GetText();
				methodDefine +=".Length";
				m_data.Results.AddText( methodDefine, TypeMappings.Int32Mapping );
				return;
			}
			res = TypeMappings.DefaultMapping;
			methodDefine += inExpr.Text;
		}
		else
		{
			// Browser-capability members are renamed by MapVersionProperty before lookup. For XML
			// types, special methods go to EmitXmlCall and this method returns without pushing
			// anything itself; other XML member names are renamed through MapPropertyName.
			if( ConversionHelpers.IsBrowserCapabilitiesType( baseType.TypeName ) )
			{
				inExpr.Text = ConversionHelpers.MapVersionProperty( inExpr.Text );
			}
			else if( XmlNameMapper.IsXmlSystemType( baseType.TypeName ) )
			{
				if( XmlNameMapper.IsXmlSpecialMethod( inExpr.Text ) )
				{
					XmlNameMapper.EmitXmlCall( m_data, inExpr.Text, first, c, i );
					return;
				}
				inExpr.Text = XmlNameMapper.MapPropertyName( baseType.TypeName, inExpr.Text );
			}

			// Need analyse if is collection.
			if( ConversionHelpers.IsSpecialCollectionType( baseType.TypeName ) && inExpr.Text.ToLower().Equals("key") )
			{
				// key on a special collection is looked up under the name Keys.
				inExpr.Text = "Keys";
			}

			// 2. check if it's a variable(Field Property Method)
			FieldInfo fi = baseType.FindField( inExpr.Text );
			PropertyInfo pi = baseType.FindProperty( inExpr.Text );
			MethodInfo mi = null;
			if( fi!=null )
			{
				// It's a field. Convert field.
				methodDefine += fi.Name;
				res = new TypeReference( fi.FieldType.FullName );
				methodDefine +="(";
				while( c!=null )
				{
					methodDefine +=  c.GetText();
					c=c.GetNext();
					if( c!=null )
						methodDefine += ", ";
				}
				methodDefine +=")";
			}
			else if( pi!=null )
			{
				// It's a property. Convert property.
				if( pi.CanRead )
				{
					// Can read: property.
					methodDefine += pi.Name;

					// hasIndexList marks a second argument list that is written after the first as
					// an index; useValues selects .Values (cookie collections) instead of
					// .GetValues.
					bool hasIndexList = false;
					bool useValues = false;
					if( ConversionHelpers.IsSpecialCollectionType( pi.PropertyType.FullName ) )
					{
						// args now holds only the lists after the first, so Count > 0 means a form
						// like x.Form("a")(1), which with a numeric index becomes
						// x.Form.GetValues("a")(1 - 1) typed String.
						if( args != null && args.Count > 0 )
						{
							res = TypeMappings.StringMapping;
							if( !ConversionHelpers.IsCookieCollectionType( pi.PropertyType.FullName ) )
								methodDefine +=".GetValues";
							else
								useValues = true;
							hasIndexList = true;
						}
						else if( ConversionHelpers.IsCookieCollectionType( pi.PropertyType.FullName ) )
							res = new TypeReference("System.Web.HttpCookie");
						else if( i > 0 )
							res = TypeMappings.StringMapping;
						else
							res = new TypeReference( pi.PropertyType.FullName );
					}
					else if( ConversionHelpers.IsKnownComClass( pi.PropertyType.FullName ) && i>0 )
						res = new TypeReference( ConversionHelpers.MapFieldCollectionToObject( pi.PropertyType.FullName ) );
					else if( ConversionHelpers.IsAdoRecordsetType( baseType.TypeName ) && pi.Name.ToLower().Equals("activeconnection") )
						// The activeConnection of command is specail.
						res = new TypeReference("ADODB.Connection");
					else
					{
						res = new TypeReference( pi.PropertyType.FullName );
						if( i>0 && res.Members!=null && res.Members.HasDefaultMembers() )
						{
							TypeReference modifiedType = res.Members.GetTypeReference();
							if( modifiedType != null )
								res = modifiedType;
						}
					}

					// Unlike EmitMemberReference, parentheses are added only when there are
					// arguments, so an unindexed property is written as its bare name.
					bool hasBrackets = false;
					if( c!=null )
					{
						methodDefine +="(";
						hasBrackets = true;
					}
					while( c!=null )
					{
						methodDefine +=  c.GetText();
						c=c.GetNext();
						if( c!=null )
							methodDefine += ", ";
					}
					if( hasBrackets )
						methodDefine +=")";

					if( hasIndexList )
					{
						if( useValues )
							methodDefine +=".Values";
						methodDefine +="(";
						// The second list is popped and each index is written by kind: variant,
						// string and custom indexes are passed as they are, any other kind gets "
						// - 1" appended, e.g. 3 becomes "3 - 1".
						c = (ValueNode) args.Pop();
						TypeReference argType = null;
						while( c!=null )
						{
							argType = c.GetTypeInfo();
							if( argType.IsVariant() || argType.Kind == MemberFlags.String || argType.Kind == MemberFlags.Custom )
								methodDefine += c.GetText();
							else
								methodDefine += c.GetText()+" - 1";
							c=c.GetNext();
							if( c!=null )
								methodDefine += ", ";
						}
						methodDefine +=")";
					}
				}
				else
				{
					// Can't read: method.
					mi = pi.GetGetMethod();
					methodDefine +=mi.Name;
					res = new TypeReference( mi.ReturnType.FullName );

					ParameterInfo[] parameters = mi.GetParameters();
					methodDefine +="(";
					int j=0;
					while( c!=null )
					{
						methodDefine +=  ConversionHelpers.CoerceToTypeRef( c, new TypeReference( parameters[j].ParameterType.FullName ));
						j++;
						c=c.GetNext();
						if( c!=null )
							methodDefine += ", ";
					}

					methodDefine +=")";
				}
			}
			else
			{
				// 3. It's a method, need match all methods with same name and same parameter number.
				ArrayList entryPoints = baseType.FindMethods( inExpr.Text, i );
				if( entryPoints!=null )
				{
					if( c!=null )
					{
						int nIndex = ConversionHelpers.BestOverloadIndex( c, entryPoints );
						mi = (MethodInfo)entryPoints[nIndex];
						methodDefine += mi.Name;

						// Convert createObject with value.
						bool isCO = false;
						string coObject = null;
						if( methodDefine.ToLower().Equals("server.createobject") )
						{
							isCO = true;
							if( c.IsFlagged )
							{
								coObject = c.GetUnquotedText();
								m_data.Writer.RegisterLowerName( coObject );

								if( ConversionHelpers.IsBrowserTypeProgId( coObject ) )
								{
									methodDefine = "Request.Browser";
									res = new TypeReference( "System.Web.HttpBrowserCapabilities" );
									m_data.Results.AddText( methodDefine, res );
									return;
								}
								else
								{
									res = new TypeReference( coObject );
									methodDefine = ConversionHelpers.BuildCreateObjectExpression( res );
									m_data.Results.AddText( methodDefine, res );
									return;
								}
							}
							else
								isCO = false;
						}

						res = new TypeReference( mi.ReturnType.FullName );
						if( isCO )
							//Handle special createobject
							res = new TypeReference( coObject );

						ParameterInfo[] parameters = mi.GetParameters();
						methodDefine +="(";
						int j=0;
						while( c!=null )
						{
							methodDefine +=  ConversionHelpers.CoerceToTypeRef( c, new TypeReference( parameters[j].ParameterType.FullName ));
							j++;
							c=c.GetNext();
							if( c!=null )
								methodDefine += ", ";
						}

						methodDefine +=")";
					}
					else
					{
						methodDefine = methodDefine + inExpr.Text+"()";
						// With no arguments the first candidate's return type types the result.
						res = new TypeReference( ((MethodInfo)entryPoints[0]).ReturnType.FullName );
					}
				}
				else if( firstType!=null && firstType.IsArray && inExpr.Text.ToLower().Equals("count") )
				{
					// We need dynamic check if it's Array.
					methodDefine = first.GetText();
					methodDefine +=".Length";
					m_data.Results.AddText( methodDefine, TypeMappings.Int32Mapping );
					return;
				}
			}
		}

		if( res == null )
			res =  TypeMappings.DefaultMapping;//default to variant

		m_data.Results.AddText( methodDefine, res );
	}

	/// <summary>
	/// Consumes the argument lists and base object of a call and pushes nothing back; its only
	/// effect is binding argument types when the base is a script-defined class. A variant base
	/// returns at once, and any exception, such as Peek on an empty detached stack, is swallowed.
	/// </summary>
	public void EmitGuardedCall(ExprState inExpr)
	{
		try
		{
			System.Collections.Stack outStack = m_data.Results.DetachNodes();
			ValueNode nArgs = (ValueNode) outStack.Peek();
			// eTemp keeps the list head because the counting loop advances nArgs to null.
			ValueNode eTemp = nArgs;
			int i = 0;
			for( ; nArgs!=null; nArgs=nArgs.GetNext() )
				i++;

			ValueNode first = m_data.Results.PopNodes(1);

			TypeReference firstType = first.GetTypeInfo();

			if( firstType.IsVariant() )
				return;

			if( firstType.SourceScope != null )
			{
				this.EmitProcedureArguments( first, inExpr, firstType.SourceScope, i, eTemp );
				return;
			}
		}
		catch{}
	}

	/// <summary>
	/// Counted-argument counterpart of EmitGuardedCall: only a script-defined class base leads to
	/// type binding, and other bases and their arguments are popped and dropped.
	/// </summary>
	public void EmitObjectCall(ExprState inExpr)
	{
		// PopScope() gives the argument count, and the argument list is read at that depth below the base
		// object.
		int nArgs = m_data.Results.PopScope();
		ValueNode arg = m_data.Results.PopNodes(nArgs);
		ValueNode base_ = m_data.Results.PopNodes(1);
		TypeReference baseType = base_.GetTypeInfo();
		if( baseType.SourceScope != null )
		{
			EmitProcedureArguments( base_, inExpr, baseType.SourceScope, nArgs, arg );
			return;
		}
	}

	/// <summary>
	/// Binds types for obj.member = value on a script-defined class without writing anything;
	/// PopNodes(2) returns the object node with the value as its next node.
	/// </summary>
	public void EmitBoundSet( ExprState inExpr, bool resolve )
	{
		ValueNode firstOpnd = m_data.Results.PopNodes(2);
		TypeReference firstType = firstOpnd.GetTypeInfo();
		if( firstType.SourceScope != null )
		{
			// A custom-kind value is resolved first when resolve is set, so the type BindArguments
			// reads comes from the resolved node.
			if( firstOpnd.GetNext().GetKind() == MemberFlags.Custom )
			{
				if( resolve )
					ConversionHelpers.ResolveMemberAccess( firstOpnd.GetNext() );
			}
			this.BindArguments( firstOpnd, inExpr.Text, firstType.SourceScope, null, firstOpnd.GetNext() );
		}
	}

	/// <summary>
	/// Indexed form of EmitBoundSet: the stack holds the target, then its argument lists, then the
	/// value on top, so they are popped in that reverse order.
	/// </summary>
	public void EmitBoundAssign( ExprState inExpr, bool resolve )
	{
		ValueNode value = m_data.Results.PopNodes(1);
		System.Collections.Stack args = m_data.Results.DetachNodes();
		ValueNode target = m_data.Results.PopNodes(1);
		TypeReference targetType = target.GetTypeInfo();
		if( targetType.SourceScope != null )
		{
			if( value.GetKind() == MemberFlags.Custom )
			{
				if( resolve )
					ConversionHelpers.ResolveMemberAccess( value );
			}
			this.BindArguments( target, inExpr.Text, targetType.SourceScope, args, value );
		}
	}

	/// <summary>
	/// Translates New ClassName. RegisterLowerName runs for every name, found or not.
	/// </summary>
	public void EmitNewObject( ExprState inExpr )
	{
		SymbolNode classDef = m_data.Symbols.FindGlobal( inExpr.Text );
		m_data.Writer.RegisterLowerName( inExpr.Text );
		if( classDef == null )
		{
			if( ConversionHelpers.IsRegExpProgId( inExpr.Text ) )
			{
				m_data.Results.AddText( "New "+ConversionHelpers.RegExpClassName()+"()", new TypeReference( ConversionHelpers.RegExpClassName() ) );
				return;
			}
			m_data.Results.AddText( "New "+inExpr.Text+"()", TypeMappings.ReferenceMapping );
			return;
		}
		// A class with a converter has its converter value recorded in m_data.Source; when classes
		// are embedded and that converter is ready, the page instance is passed as New Cls(Me).
		if( classDef.Converter != null )
		{
			m_data.Source.AddIdentifier( classDef.Converter.Value );
			if( BuildContext.classEmbedIn && classDef.Converter.IsReady )
			{
				m_data.Results.AddText( "New "+m_data.ResolveSymbol( classDef )+"(Me)", new TypeReference( classDef ) );
				return;
			}
		}
		// Otherwise the class is constructed without arguments and typed by its own symbol.
		m_data.Results.AddText( "New "+m_data.ResolveSymbol( classDef )+"()", new TypeReference( classDef ) );
	}

	/// <summary>
	/// Builds the ExprState that EmitVariable and EmitObjectExpression recognise as the With-dot
	/// token, so a member of the innermost With object can be emitted like a named variable.
	/// </summary>
	public ExprState CreateThisReference()
	{
		ExprState q = new ExprState();
		q.Text = ".";
		q.Kind = (MemberFlags) Parser.TokenWithdot;
		return q;
	}

	/// <summary>
	/// Moves the With object node from the result stack onto m_withStack without writing output;
	/// the stack is created on first use, and each push needs a matching EndWithScope.
	/// </summary>
	public void BeginWithBlock()
	{
		if( m_withStack == null )
		{
			m_withStack = new Stack();
		}
		ValueNode fcvar = m_data.Results.PopNodes(1);
		m_withStack.Push( fcvar );
	}

	/// <summary>
	/// A null stack means no With block was ever begun and is ignored; an existing but empty stack
	/// makes Pop throw.
	/// </summary>
	public void EndWithScope()
	{
		if( m_withStack == null )
			return;
		m_withStack.Pop();
	}

	/// <summary>
	/// Does the same push as BeginWithBlock, then writes the With line at the current indent and
	/// calls m_data.Begin() before the body is emitted.
	/// </summary>
	public void WriteWithBlock()
	{
		if( m_withStack == null )
		{
			m_withStack = new Stack();
		}
		ValueNode fcvar = m_data.Results.PopNodes(1);
		m_withStack.Push( fcvar );
		string str = m_data.Indent+"With ";
		str += fcvar.GetText();
		str += "\r\n";
		m_data.Writer.WriteBody(str);
		m_data.Begin();
	}

	/// <summary>
	/// Pops the With object and calls m_data.End() before reading Indent, so End With is written at
	/// the level End leaves. With no stack at all it only reports ErrInvalid_EndWith and writes
	/// nothing.
	/// </summary>
	public void WriteEndWith()
	{
		if( m_withStack == null )
		{
			m_data.ReportError( ResourceLookup.GetString("ErrInvalid_EndWith") );
			return;
		}
		m_withStack.Pop();
		m_data.End();
		string str = m_data.Indent;
		str += "End With\r\n";
		m_data.Writer.WriteBody(str);
	}

	/// <summary>
	/// Fullest expression form of base.member(args)(more args): besides the renames of
	/// EmitMemberAccess, it falls back to the base's symbol definition for fields, properties and
	/// methods missing from reflection, warns on unknown members, shifts indexes to zero-based, and
	/// appends trailing argument lists. Exceptions are reported as errors and leave no node pushed.
	/// </summary>
	public void EmitFunctionCall( ExprState inExpr )
	{
		try
		{
			TypeReference res = null;
			System.Collections.Stack		args = null;
			ValueNode c = null;
			int i = 0;

			if( inExpr.IsResolved )
			{
				args = m_data.Results.DetachNodes();
				c = (ValueNode) args.Peek();
				ValueNode cTemp;
				for( cTemp=c; cTemp!=null; cTemp=cTemp.GetNext() )
					i++;
			}

			// 1. get the base data;
			ValueNode first = m_data.Results.PopNodes(1);
			// definition is the script symbol behind the base node, consulted whenever reflection
			// metadata lacks the member.
			SymbolNode definition = first.GetDefinition();
			TypeReference firstType = first.GetTypeInfo();
			if( firstType.SourceScope != null )
			{
				this.EmitCallExpression( first, inExpr, firstType.SourceScope, i, args );
				return;
			}

			// Poping the arguments.
			if( i > 0 )
				args.Pop();

			ReflectionLookup baseType = first.GetTypeInfo().Members;
			string methodDefine = first.GetText()+".";

			if( baseType == null )
			{
				if( firstType!=null && firstType.IsArray && inExpr.Text.ToLower().Equals("count") )
				{
					// We need dynamic check if it's Array.
					methodDefine = first.GetText();
					methodDefine +=".Length";
					m_data.Results.AddText( methodDefine, TypeMappings.Int32Mapping );
					return;
				}
				res = TypeMappings.DefaultMapping;
				// Item with no parentheses drops the trailing dot so the base itself is used, e.g.
				// "x." becomes "x"; with parentheses it is written as x.Item(args) in its source
				// spelling.
				if( inExpr.Text.ToLower().Equals("item") )
				{
					if( !inExpr.IsResolved )
						methodDefine = methodDefine.Remove( methodDefine.Length-1, 1 );
					else
						methodDefine += inExpr.Text;
				}
				else
					methodDefine += inExpr.Text;
				if( inExpr.IsResolved )
				{
					methodDefine +="(";
					while( c!=null )
					{
						methodDefine +=  c.GetText();
						c=c.GetNext();
						if( c!=null )
							methodDefine += ", ";
					}
					methodDefine +=")";
				}
			}
			else
			{
				if( ConversionHelpers.IsBrowserCapabilitiesType( baseType.TypeName ) )
				{
					inExpr.Text = ConversionHelpers.MapVersionProperty( inExpr.Text );
				}
				else if( XmlNameMapper.IsXmlSystemType( baseType.TypeName ) )
				{
					if( XmlNameMapper.IsXmlSpecialMethod( inExpr.Text ) )
					{
						XmlNameMapper.EmitXmlCall( m_data, inExpr.Text, first, c, i );
						return;
					}
					inExpr.Text = XmlNameMapper.MapPropertyName( baseType.TypeName, inExpr.Text );
				}

				FieldInfo fi = baseType.FindField( inExpr.Text );
				// Field and property are each looked up in reflection first and in the script
				// definition second.
				if( fi == null && definition != null )
					fi = definition.FindField( inExpr.Text );
				PropertyInfo pi = baseType.FindProperty( inExpr.Text );
				if( pi == null && definition != null )
					pi = definition.FindProperty( inExpr.Text );

				if( fi != null )
				{
					// It's a field. Convert field.
					methodDefine += fi.Name;
					res = new TypeReference( fi.FieldType.FullName );
					if( c != null )
					{
						methodDefine +="(";
						while( c!=null )
						{
							methodDefine +=  c.GetText();
							c=c.GetNext();
							if( c!=null )
								methodDefine += ", ";
						}
						methodDefine +=")";
					}
				}
				else if( pi!=null )
				{
					// It's a property. Convert property.
					if( pi.CanRead )
					{
						// Can read: property.
						methodDefine += pi.Name;
						bool hasIndexList = false;
						bool isCollection = false;
						bool useValues = false;
						if( ConversionHelpers.IsSpecialCollectionType( pi.PropertyType.FullName ) )
						{
							// With further lists the first is a key and the second an index:
							// cookie collections use .Values, the static-objects collection adds
							// no suffix, other collections add .GetValues, and all are typed
							// String.
							isCollection = true;
							if( args != null && args.Count > 0 )
							{
								res = TypeMappings.StringMapping;
								if( ConversionHelpers.IsCookieCollectionType( pi.PropertyType.FullName ) )
									useValues = true;
								else if( !ConversionHelpers.IsStaticObjectsCollection( pi.PropertyType.FullName ) )
									methodDefine +=".GetValues";
								hasIndexList = true;
							}
							else if( ConversionHelpers.IsCookieCollectionType( pi.PropertyType.FullName ) )
							{
								// A cookie collection indexed once yields an HttpCookie; unindexed
								// it keeps the collection type.
								if( i > 0 )
									res = new TypeReference("System.Web.HttpCookie");
								else
									res = new TypeReference( pi.PropertyType.FullName );
							}
							else if( ConversionHelpers.IsStaticObjectsCollection( pi.PropertyType.FullName ) )
								res = TypeMappings.CustomMapping;
							else if( i > 0 )
								res = TypeMappings.StringMapping;
							else
								res = new TypeReference( pi.PropertyType.FullName );
						}
						else if( ConversionHelpers.IsKnownComClass( pi.PropertyType.FullName ) && i>0 )
							res = new TypeReference( ConversionHelpers.MapFieldCollectionToObject( pi.PropertyType.FullName ) );
						else if( ConversionHelpers.IsAdoRecordsetType( baseType.TypeName ) && pi.Name.ToLower().Equals("activeconnection") )
							// The activeConnection of command is specail.
							res = new TypeReference("ADODB.Connection");
						else
						{
							res = new TypeReference( pi.PropertyType.FullName );
							if( i>0 && res.Members!=null && res.Members.HasDefaultMembers() )
							{
								TypeReference modifiedType = res.Members.GetTypeReference();
								if( modifiedType != null )
									res = modifiedType;
							}
						}

						bool hasBrackets = false;
						if( c!=null )
						{
							methodDefine +="(";
							hasBrackets = true;
						}
						// Collection indexes are one-based in script, zero-based in .NET.
						bool zeroBased = false;
						// The shift applies to Item on Application/Session state and to every
						// special collection: an Int32 argument 2 is written "2 - 1", while a
						// string key "k" stays "k".
						if( (pi.Name == "Item" && ConversionHelpers.IsApplicationOrSessionState( baseType.TypeName )) || isCollection )
							zeroBased = true;
						while( c!=null )
						{
							if( zeroBased )
							{
								TypeReference argType = c.GetTypeInfo();
								if( argType.IsVariant() || argType.Kind == MemberFlags.String || argType.Kind == MemberFlags.Custom )
									methodDefine += c.GetText();
								else
									methodDefine += c.GetText()+" - 1";
							}
							else
								methodDefine += c.GetText();
							c=c.GetNext();
							if( c!=null )
								methodDefine += ", ";
						}
						if( hasBrackets )
							methodDefine +=")";

						if( hasIndexList )
						{
							if( useValues )
								methodDefine +=".Values";
							methodDefine +="(";
							c = (ValueNode) args.Pop();
							TypeReference argType = null;
							while( c!=null )
							{
								argType = c.GetTypeInfo();
								if( argType.IsVariant() || argType.Kind == MemberFlags.String || argType.Kind == MemberFlags.Custom )
									methodDefine += c.GetText();
								else
									methodDefine += c.GetText()+" - 1";
								c=c.GetNext();
								if( c!=null )
									methodDefine += ", ";
							}
							methodDefine +=")";
						}
					}
					else
					{
						// Can't read: method.
						MethodInfo mi = pi.GetGetMethod();
						methodDefine +=mi.Name;
						res = new TypeReference( mi.ReturnType.FullName );

						ParameterInfo[] parameters = mi.GetParameters();
						methodDefine +="(";
						int j=0;
						while( c!=null )
						{
							methodDefine +=  ConversionHelpers.CoerceToTypeRef( c, new TypeReference( parameters[j].ParameterType.FullName ));
							j++;
							c=c.GetNext();
							if( c!=null )
								methodDefine += ", ";
						}
						methodDefine +=")";
					}
				}
				else
				{
					// It's a method, need match all methods with same name and same parameter number.
					bool zeroBased = false;
					// key on a special collection is renamed before method lookup, to Item for
					// static objects and to Keys otherwise, and its arguments then get the
					// zero-based shift instead of parameter coercion.
					if( ConversionHelpers.IsSpecialCollectionType( baseType.TypeName ) && inExpr.Text.ToLower().Equals("key") )
					{
						if( ConversionHelpers.IsStaticObjectsCollection( baseType.TypeName ) )
							inExpr.Text = "Item";
						else
							inExpr.Text = "Keys";
						zeroBased = true;
					}
					ArrayList entryPoints = baseType.FindMethods( inExpr.Text, i );
					// Here both a null and an empty reflection result fall back to the
					// definition's methods.
					if( entryPoints == null || entryPoints.Count == 0 )
					{
						if( definition != null )
							entryPoints = definition.FindMethods( inExpr.Text, i );
					}
					if( entryPoints!=null )
					{
						if( c!=null )
						{
							int nIndex = ConversionHelpers.BestOverloadIndex( c, entryPoints );
							MethodInfo mi = (MethodInfo)entryPoints[nIndex];
							methodDefine +=mi.Name;

							// Convert createObject with value.
							bool isCO = false;
							string coObject = null;
							if( methodDefine.ToLower().Equals("server.createobject") )
							{
								isCO = true;
								if( c.IsFlagged )
								{
									coObject = c.GetUnquotedText();
									m_data.Writer.RegisterLowerName( coObject );

									if( ConversionHelpers.IsBrowserTypeProgId( coObject ) )
									{
										methodDefine = "Request.Browser";
										res = new TypeReference( "System.Web.HttpBrowserCapabilities" );
										m_data.Results.AddText( methodDefine, res );
										return;
									}
									else
									{
										res = new TypeReference( coObject );
										methodDefine = ConversionHelpers.BuildCreateObjectExpression( res );
										m_data.Results.AddText( methodDefine, res );
										return;
									}
								}
								else
									isCO = false;
							}

							res = new TypeReference( mi.ReturnType.FullName );
							if( isCO )
								//Handle special createobject
								res = new TypeReference( coObject );

							ParameterInfo[] parameters = mi.GetParameters();
							methodDefine +="(";
							int j=0;
							while( c!=null )
							{
								if( zeroBased )
								{
									TypeReference argType = c.GetTypeInfo();
									if( argType.IsVariant() || argType.Kind == MemberFlags.String || argType.Kind == MemberFlags.Custom )
										methodDefine += c.GetText();
									else
										methodDefine += c.GetText()+" - 1";
								}
								else
									methodDefine += ConversionHelpers.CoerceToTypeRef( c, new TypeReference( parameters[j].ParameterType.FullName ));
								j++;
								c = c.GetNext();
								if( c != null )
									methodDefine += ", ";
							}
							methodDefine +=")";
						}
						else
						{
							methodDefine = methodDefine + inExpr.Text+"()";
							res = new TypeReference( ((MethodInfo)entryPoints[0]).ReturnType.FullName );
						}
					}
					else
					{
						// No method anywhere: Count on an array still maps to .Length, and
						// anything else is written verbatim with its arguments, typed variant,
						// with an unknown-member warning.
						if( firstType!=null && firstType.IsArray && inExpr.Text.ToLower().Equals("count") )
						{
							// We need dynamic check if it's Array.
							methodDefine = first.GetText();
							methodDefine +=".Length";
							m_data.Results.AddText( methodDefine, TypeMappings.Int32Mapping );
							return;
						}
						res = TypeMappings.DefaultMapping;
						methodDefine += inExpr.Text;
						if( inExpr.IsResolved )
						{
							methodDefine +="(";
							while( c!=null )
							{
								methodDefine +=  c.GetText();
								c=c.GetNext();
								if( c!=null )
									methodDefine += ", ";
							}
							methodDefine +=")";
						}
						m_data.ReportWarning( ResourceLookup.GetFormattedString( "ErrUnknow_ObjectMember", new object[] { inExpr.Text } ) );
					}
				}
			}

			// Remaining argument lists apply to the result.
			if( inExpr.IsResolved )
			{
				// k counts down from the Count at loop start, so each list is popped exactly once
				// while the stack shrinks; e.g. obj.M(1)(2) gets "(2)" appended after the member
				// text.
				for( int k = args.Count; k > 0; k-- )
				{
					c = (ValueNode) args.Pop();
					methodDefine +="(";
					for( ; c!=null; c=c.Next )
					{
						methodDefine += c.GetText();
						if( c.Next != null )
							methodDefine += ", ";
					}
					methodDefine +=")";
				}
			}

			if( res == null )
				res = TypeMappings.DefaultMapping;//default to variant

			m_data.Results.AddText( methodDefine, res );
		}
		catch(Exception ee)
		{
			// The full exception text is reported and no node is pushed for this expression.
			m_data.ReportError( ee.ToString() );
		}
	}

	/// <summary>
	/// Writes a call statement obj.Method args as an indented line. The argument lists stay in
	/// outStack and the first list is popped only once a method is matched, so the fallback paths
	/// still receive it.
	/// </summary>
	public void EmitSubStatement( ExprState inExpr )
	{
		try
		{
			System.Collections.Stack outStack = m_data.Results.DetachNodes();
			ValueNode nArgs = (ValueNode) outStack.Peek();
			// For Write, custom-kind argument nodes are resolved before anything reads their text.
			if( inExpr.Text.ToLower().Equals("write") )
			{
				this.MarkByRefArguments( nArgs );
			}
			ValueNode eTemp = nArgs;
			int i = 0;
			for( ; nArgs!=null; nArgs=nArgs.GetNext() )
				i++;

			string methodDefine = "";
			ValueNode first = m_data.Results.PopNodes(1);
			SymbolNode definition = first.GetDefinition();
			TypeReference firstType = first.GetTypeInfo();

			// A variant base cannot be checked, so the text is built by PushMemberFallback and
			// immediately popped back off the result stack to be written.
			if( firstType.IsVariant() )
			{
				this.PushMemberFallback( first, inExpr.Text, outStack );
				m_data.Writer.WriteBody( m_data.Indent );
				m_data.Writer.WriteBody( m_data.Results.PopNodes(1).GetText() );
				m_data.Writer.WriteBody( "\r\n" );
				return;
			}

			if( firstType.SourceScope != null )
			{
				this.EmitProcedureStatement( first, inExpr, firstType.SourceScope, i, eTemp );
				return;
			}

			// XML special methods go through EmitXmlCall, and the node left on the result stack is
			// written as the statement.
			if( XmlNameMapper.IsXmlSystemType( firstType.TypeName ) )
			{
				if( XmlNameMapper.IsXmlSpecialMethod( inExpr.Text ) )
				{
					XmlNameMapper.EmitXmlCall( m_data, inExpr.Text, first, eTemp, i );
					m_data.Writer.WriteBody( m_data.Indent );
					m_data.Writer.WriteBody( m_data.Results.PopNodes(1).GetText() );
					m_data.Writer.WriteBody( "\r\n" );
					return;
				}
				inExpr.Text = XmlNameMapper.MapPropertyName( firstType.TypeName, inExpr.Text );
			}

			ReflectionLookup baseType = firstType.Members;
			ArrayList entryPoints = null;
			if( baseType != null )
				entryPoints = baseType.FindMethods( inExpr.Text, i );
			// The definition is tried only when reflection returned null; an empty list from
			// reflection leads straight to the fallback below.
			if( entryPoints == null && definition != null )
				entryPoints = definition.FindMethods( inExpr.Text, i );

			if( entryPoints == null || entryPoints.Count == 0 )
			{
				// A mail Send with no matching member becomes SmtpMail.Send(obj) with no
				// arguments, or SmtpMail.Send(args) with them, in which case the object itself is
				// not written.
				if( ConversionHelpers.IsMailSendMethod( firstType, inExpr.Text ) )
				{
					methodDefine = "SmtpMail.Send(";
					if( i == 0 )
						methodDefine += first.GetText();
					else
					{
						int k = 0;
						for( ; eTemp!=null; eTemp=eTemp.GetNext() )
						{
							methodDefine += eTemp.GetText();
							k++;
							// k != i puts a separator after every argument except the last.
							if( k != i )
								methodDefine += ", ";
						}
					}
					methodDefine +=")";
					m_data.Writer.WriteBody( m_data.Indent+methodDefine+"\r\n" );
					return;
				}
				m_data.ReportWarning( ResourceLookup.GetFormattedString( "ErrUnknow_ObjectMember", new object[] { inExpr.Text } ) );
				this.PushMemberFallback( first, inExpr.Text, outStack );
				m_data.Writer.WriteBody( m_data.Indent );
				m_data.Writer.WriteBody( m_data.Results.PopNodes(1).GetText() );
				m_data.Writer.WriteBody( "\r\n" );
				return;
			}

			methodDefine = first.GetText()+".";
			// BestOverloadIndex sees the whole first list through eTemp, which was saved before
			// the counting loop.
			int nIndex = ConversionHelpers.BestOverloadIndex( eTemp, entryPoints );
			MethodInfo mi = (MethodInfo)entryPoints[nIndex];
			ParameterInfo[] parameters = mi.GetParameters();
			methodDefine += mi.Name;
			methodDefine +="(";
			int j=0;
			// Only now is the first list removed from outStack, so the loop further down sees just
			// the trailing lists.
			if( eTemp != null )
				outStack.Pop();
			while( eTemp!=null )
			{
				methodDefine += ConversionHelpers.CoerceToTypeRef( eTemp, new TypeReference( parameters[j].ParameterType.FullName ));
				j++;
				if( j != i )
					methodDefine += ", ";
				eTemp = eTemp.GetNext();
			}
			methodDefine +=")";

			// Remaining argument lists apply to the result.
			for( int k = outStack.Count; k > 0; k-- )
			{
				ValueNode argList = (ValueNode) outStack.Pop();
				methodDefine +="(";
				while( argList!=null )
				{
					methodDefine += argList.GetText();
					argList = argList.GetNext();
					if( argList!=null )
						methodDefine += ", ";
				}
				methodDefine +=")";
			}
			m_data.Writer.WriteBody( m_data.Indent+methodDefine+"\r\n" );
		}
		catch(Exception ee)
		{
			// Any failure is reported with the exception text and no line is written.
			m_data.ReportError( ee.ToString() );
		}
	}

	/// <summary>
	/// Writes a call statement with no argument lists. A field or readable property is written as
	/// its bare name, a property without a public read as its getter call with (), and a method as
	/// the first candidate with ().
	/// </summary>
	public void EmitCallStatement( ExprState inExpr )
	{
		ValueNode first = m_data.Results.PopNodes(1);
		string methodDefine = null;
		TypeReference firstType = first.GetTypeInfo();
		SymbolNode definition = first.GetDefinition();
		if( firstType.IsVariant() )
		{
			this.PushMemberFallback( first, inExpr.Text, null );
			m_data.Writer.WriteBody( m_data.Indent );
			m_data.Writer.WriteBody( m_data.Results.PopNodes(1).GetText() );
			m_data.Writer.WriteBody( "\r\n" );
			return;
		}
		if( firstType.SourceScope != null )
		{
			this.EmitProcedureStatement( first, inExpr, firstType.SourceScope, 0, null );
			return;
		}
		ReflectionLookup baseType = firstType.Members;
		if( XmlNameMapper.IsXmlSystemType( firstType.TypeName ) )
		{
			if( XmlNameMapper.IsXmlSpecialMethod( inExpr.Text ) )
			{
				XmlNameMapper.EmitXmlCall( m_data, inExpr.Text, first, null, 0 );
				m_data.Writer.WriteBody( m_data.Indent );
				m_data.Writer.WriteBody( m_data.Results.PopNodes(1).GetText() );
				m_data.Writer.WriteBody( "\r\n" );
				return;
			}
			inExpr.Text = XmlNameMapper.MapPropertyName( firstType.TypeName, inExpr.Text );
		}
		// methodDefine is null here; concatenating null with a string in C# yields just the
		// string.
		methodDefine = methodDefine + first.GetText()+".";
		MethodInfo mi = null;
		if( baseType != null || definition != null )
		{
			FieldInfo fi = null;
			if( baseType != null )
				fi = baseType.FindField( inExpr.Text );
			if( fi == null && definition != null )
				fi = definition.FindField( inExpr.Text );
			PropertyInfo pi = null;
			if( baseType != null )
				pi = baseType.FindProperty( inExpr.Text );
			if( pi == null && definition != null )
				pi = definition.FindProperty( inExpr.Text );

			if( fi != null )
			{
				methodDefine += fi.Name;
			}
			else if( pi != null )
			{
				if( pi.CanRead )
					methodDefine += pi.Name;
				else
				{
					mi = pi.GetGetMethod();
					methodDefine += mi.Name+"()";
				}
			}
			else
			{
				ArrayList entryPoints = null;
				if( baseType != null )
					entryPoints = baseType.FindMethods( inExpr.Text, 0 );
				if( entryPoints == null && definition != null )
					entryPoints = definition.FindMethods( inExpr.Text, 0 );
				if( entryPoints != null )
				{
					mi = (MethodInfo)entryPoints[0];
					methodDefine += mi.Name+"()";
				}
				else if( ConversionHelpers.IsMailSendMethod( firstType, inExpr.Text ) )
				{
					// A mail Send replaces the whole line with SmtpMail.Send(obj).
					methodDefine = "SmtpMail.Send(";
					methodDefine += first.GetText();
					methodDefine += ")";
				}
				else
				{
					methodDefine += inExpr.Text;
					m_data.ReportWarning( ResourceLookup.GetFormattedString( "ErrUnknow_ObjectMember", new object[] { inExpr.Text } ) );
				}
			}
		}
		else
		{
			// With neither metadata nor definition the name is written as is, with an unknown-type
			// warning.
			methodDefine += inExpr.Text;
			m_data.ReportWarning( ResourceLookup.GetFormattedString( "ErrUnknow_ObjectType", new object[] { first.GetText() } ) );
		}
		methodDefine += "\r\n";
		m_data.Writer.WriteBody( m_data.Indent+methodDefine );
	}

	/// <summary>
	/// Object-context counterpart of EmitVariable.
	/// </summary>
	public void EmitObjectExpression( ExprState inExpr )
	{
		// For the With-dot token an empty text typed as the With object is pushed, so a following
		// member emitter builds "" + "." + name, e.g. .Fields.
		if( (int)inExpr.Kind == Parser.TokenWithdot )
		{
			ValueNode r = (ValueNode) m_withStack.Peek();
			m_data.Results.AddText( "", r.GetTypeInfo() );
			return;
		}

		SymbolNode var = m_data.Symbols.Lookup( inExpr.Text );
		// An unknown name is declared with the default type and reported as an error; unlike
		// EmitVariable it is not sealed and processing continues.
		if( var == null )
		{
			var = m_data.Symbols.Declare( inExpr.Text );
			var.ResultType = TypeMappings.DefaultMapping;
			m_data.ReportError( ResourceLookup.GetFormattedString( "ErrObject_Required", new object[] { inExpr.Text } ) );
		}
		// Every name handled past the With-dot check is registered as a field with the writer,
		// including names just declared above.
		m_data.Writer.RegisterField( var );

		object iArr = null;
		if( inExpr.IsResolved )
			iArr = m_data.Results.BuildCallSuffix();
		string result = "";
		if( iArr!=null )
		{
			if( inExpr.Text.ToLower().Equals("request") && inExpr.IsResolved )
			{
				result = var.Name+".QueryString.GetValues";
				result += iArr;
				m_data.Results.AddText( result, new TypeReference("System.Object[]") );
				return;
			}
			if( var.IsArrayKnown() )
			{
				result += m_data.ResolveSymbol(var)+iArr;
				m_data.Results.AddText( result, TypeMappings.ReferenceMapping );
				return;
			}
			// Indexed non-array use writes the resolved symbol name here, where EmitVariable
			// writes var.Name.
			result = m_data.ResolveSymbol(var)+iArr;
			String strTypeName = var.ResultType.TypeName;
			TypeReference varType = var.ResultType;
			if( strTypeName != null )
			{
				if( ConversionHelpers.IsApplicationOrSessionState( strTypeName ) )
					varType = TypeMappings.CustomMapping;
				if( ConversionHelpers.IsAdoRecordsetType( strTypeName ) )
					varType = new TypeReference("Adodb.Field");
				else if( ConversionHelpers.IsKnownComClass( strTypeName ) )
					varType = new TypeReference( ConversionHelpers.MapFieldCollectionToObject( strTypeName ) );
			}
			m_data.Results.AddText( result, varType );
			return;
		}
		// A pending symbol is pushed as its type name text rather than as a variable reference.
		if( var.IsPending )
		{
			m_data.Results.AddText( var.ResultType.TypeName, var.ResultType );
			return;
		}
		// Otherwise an object-reference node is pushed that keeps the symbol together with its
		// resolved text.
		m_data.Results.AddObjectReference( var, m_data.ResolveSymbol( var ) );
	}

	/// <summary>
	/// Value-context form of base.member(args) with three paths. With no metadata and no definition
	/// it writes verbatim with an unknown-type warning. Reflection metadata is used with a
	/// per-member definition fallback. A definition alone is used when there is no metadata. Unlike
	/// EmitFunctionCall it makes no zero-based index shifts.
	/// </summary>
	public void EmitValueExpression( ExprState inExpr )
	{
		TypeReference propType = null;
		System.Collections.Stack		args = null;
		ValueNode c = null;
		int i = 0;

		if( inExpr.IsResolved )
		{
			args = m_data.Results.DetachNodes();
			c = (ValueNode) args.Peek();
			ValueNode cTemp;
			for( cTemp=c; cTemp!=null; cTemp=cTemp.GetNext() )
				i++;
		}

		// 1. get the base data;
		ValueNode first = m_data.Results.PopNodes(1);
		SymbolNode definition = first.GetDefinition();
		TypeReference firstType = first.GetTypeInfo();
		if( firstType.SourceScope != null )
		{
			this.EmitCallExpression( first, inExpr, firstType.SourceScope, i, args );
			return;
		}

		// Poping the arguments.
		if( i > 0 )
			args.Pop();

		ReflectionLookup baseType = first.GetTypeInfo().Members;
		string methodDefine = first.GetText()+".";

		if( baseType == null && definition == null )
		{
			m_data.ReportWarning( ResourceLookup.GetFormattedString( "ErrUnknow_ObjectType", new object[] { first.GetText() } ) );
			propType = TypeMappings.DefaultMapping;
			methodDefine += inExpr.Text;
			if( inExpr.IsResolved )
			{
				methodDefine +="(";
				while( c!=null )
				{
					methodDefine +=  c.GetText();
					c=c.GetNext();
					if( c!=null )
						methodDefine += ", ";
				}
				methodDefine +=")";
			}
		}
		else if( baseType != null )
		{
			if( XmlNameMapper.IsXmlSystemType( baseType.TypeName ) )
			{
				if( XmlNameMapper.IsXmlSpecialMethod( inExpr.Text ) )
				{
					XmlNameMapper.EmitXmlCall( m_data, inExpr.Text, first, c, i );
					return;
				}
				inExpr.Text = XmlNameMapper.MapPropertyName( baseType.TypeName, inExpr.Text );
			}
			FieldInfo fi = baseType.FindField( inExpr.Text );
			if( fi == null && definition != null )
				fi = definition.FindField( inExpr.Text );
			PropertyInfo pi = baseType.FindProperty( inExpr.Text );
			if( pi == null && definition != null )
				pi = definition.FindProperty( inExpr.Text );

			if( fi != null )
			{
				// It's a field. Convert field.
				methodDefine += fi.Name;
				propType = new TypeReference( fi.FieldType.FullName );
				if( c != null )
				{
					methodDefine +="(";
					while( c!=null )
					{
						methodDefine +=  c.GetText();
						c=c.GetNext();
						if( c!=null )
							methodDefine += ", ";
					}
					methodDefine +=")";
				}
			}
			else if( pi != null )
			{
				if( pi.CanRead )
				{
					// Can read: property.
					methodDefine += pi.Name;
					// A special-collection property turns into GetValues, or HttpCookie for
					// cookies, only when it has arguments; unindexed it falls through to the later
					// branches.
					if( ConversionHelpers.IsSpecialCollectionType( pi.PropertyType.FullName ) && c != null )
					{
						if( ConversionHelpers.IsCookieCollectionType( pi.PropertyType.FullName ) )
							propType = new TypeReference("System.Web.HttpCookie");
						else
						{
							propType = new TypeReference("System.Object[]");
							methodDefine +=".GetValues";
						}
					}
					else if( ConversionHelpers.IsKnownComClass( pi.PropertyType.FullName ) && i>0 )
						propType = new TypeReference( ConversionHelpers.MapFieldCollectionToObject( pi.PropertyType.FullName ) );
					else if( ConversionHelpers.IsAdoRecordsetType( baseType.TypeName ) && pi.Name.ToLower().Equals("activeconnection") )
						// The activeConnection of command is specail.
						propType = new TypeReference("ADODB.Connection");
					else
					{
						propType = new TypeReference( pi.PropertyType.FullName );
						if( i>0 && propType.Members!=null && propType.Members.HasDefaultMembers() )
						{
							TypeReference modifiedType = propType.Members.GetTypeReference();
							if( modifiedType != null )
								propType = modifiedType;
						}
					}
					bool hasBrackets = false;
					if( c!=null )
					{
						methodDefine +="(";
						hasBrackets = true;
					}
					while( c!=null )
					{
						methodDefine +=  c.GetText();
						c=c.GetNext();
						if( c!=null )
							methodDefine += ", ";
					}
					if( hasBrackets )
						methodDefine +=")";
				}
				else
				{
					// Can't read: method.
					MethodInfo mi = pi.GetGetMethod();
					methodDefine +=mi.Name;
					propType = new TypeReference( mi.ReturnType.FullName );
					ParameterInfo[] parameters = mi.GetParameters();
					methodDefine +="(";
					int j=0;
					while( c!=null )
					{
						methodDefine +=  ConversionHelpers.CoerceToTypeRef( c, new TypeReference( parameters[j].ParameterType.FullName ));
						j++;
						c=c.GetNext();
						if( c!=null )
							methodDefine += ", ";
					}
					methodDefine +=")";
				}
			}
			else
			{
				ArrayList entryPoints = baseType.FindMethods( inExpr.Text, i );
				if( entryPoints == null || entryPoints.Count == 0 )
				{
					if( definition != null )
						entryPoints = definition.FindMethods( inExpr.Text, i );
				}
				if( entryPoints != null )
				{
					if( c != null )
					{
						int nIndex = ConversionHelpers.BestOverloadIndex( c, entryPoints );
						MethodInfo mi = (MethodInfo)entryPoints[nIndex];
						methodDefine += mi.Name;

						// Convert createObject with value.
						bool isCO = false;
						string coObject = null;
						if( methodDefine.ToLower().Equals("server.createobject") )
						{
							isCO = true;
							if( c.IsFlagged )
							{
								coObject = c.GetUnquotedText();
								m_data.Writer.RegisterLowerName( coObject );

								if( ConversionHelpers.IsBrowserTypeProgId( coObject ) )
								{
									methodDefine = "Request.Browser";
									propType = new TypeReference( "System.Web.HttpBrowserCapabilities" );
									m_data.Results.AddText( methodDefine, propType );
									return;
								}
								else
								{
									propType = new TypeReference( coObject );
									methodDefine = ConversionHelpers.BuildCreateObjectExpression( propType );
									m_data.Results.AddText( methodDefine, propType );
									return;
								}
							}
							else
								isCO = false;
						}

						propType = new TypeReference( mi.ReturnType.FullName );
						if( isCO )
							//Handle special createobject
							propType = new TypeReference( coObject );

						ParameterInfo[] parameters = mi.GetParameters();
						methodDefine +="(";
						int j=0;
						while( c!=null )
						{
							methodDefine +=  ConversionHelpers.CoerceToTypeRef( c, new TypeReference( parameters[j].ParameterType.FullName ));
							j++;
							c=c.GetNext();
							if( c!=null )
								methodDefine += ", ";
						}
						methodDefine +=")";
					}
					else
					{
						methodDefine = methodDefine + inExpr.Text+"()";
					}
				}
				else
				{
					propType = TypeMappings.DefaultMapping;
					methodDefine += inExpr.Text;
					if( inExpr.IsResolved )
					{
						methodDefine +="(";
						while( c!=null )
						{
							methodDefine +=  c.GetText();
							c=c.GetNext();
							if( c!=null )
								methodDefine += ", ";
						}
						methodDefine +=")";
					}
					m_data.ReportWarning( ResourceLookup.GetFormattedString( "ErrUnknow_ObjectMember", new object[] { inExpr.Text } ) );
				}
			}
		}
		else if( definition != null )
		{
			// Definition-only path: the same rules as the reflection path, but the ADO
			// activeConnection case is guarded on baseType, and a property without a getter is
			// written by name with its arguments.
			FieldInfo fi = definition.FindField( inExpr.Text );
			PropertyInfo pi = definition.FindProperty( inExpr.Text );
			if( fi != null )
			{
				// It's a field. Convert field.
				methodDefine += fi.Name;
				propType = new TypeReference( fi.FieldType.FullName );
				methodDefine +="(";
				while( c!=null )
				{
					methodDefine +=  c.GetText();
					c=c.GetNext();
					if( c!=null )
						methodDefine += ", ";
				}
				methodDefine +=")";
			}
			else if( pi != null )
			{
				if( pi.CanRead )
				{
					// Can read: property.
					methodDefine += pi.Name;
					if( ConversionHelpers.IsSpecialCollectionType( pi.PropertyType.FullName ) && c != null )
					{
						if( ConversionHelpers.IsCookieCollectionType( pi.PropertyType.FullName ) )
							propType = new TypeReference("System.Web.HttpCookie");
						else
						{
							propType = new TypeReference("System.Object[]");
							methodDefine +=".GetValues";
						}
					}
					else if( ConversionHelpers.IsKnownComClass( pi.PropertyType.FullName ) && i>0 )
						propType = new TypeReference( ConversionHelpers.MapFieldCollectionToObject( pi.PropertyType.FullName ) );
					else if( baseType != null && ConversionHelpers.IsAdoRecordsetType( baseType.TypeName ) && pi.Name.ToLower().Equals("activeconnection") )
						propType = new TypeReference("ADODB.Connection");
					else
					{
						propType = new TypeReference( pi.PropertyType.FullName );
						if( i>0 && propType.Members!=null && propType.Members.HasDefaultMembers() )
						{
							TypeReference modifiedType = propType.Members.GetTypeReference();
							if( modifiedType != null )
								propType = modifiedType;
						}
					}
					bool hasBrackets = false;
					if( c!=null )
					{
						methodDefine +="(";
						hasBrackets = true;
					}
					while( c!=null )
					{
						methodDefine +=  c.GetText();
						c=c.GetNext();
						if( c!=null )
							methodDefine += ", ";
					}
					if( hasBrackets )
						methodDefine +=")";
				}
				else
				{
					// Can't read: method.
					MethodInfo mi = pi.GetGetMethod();
					if( mi != null )
					{
						methodDefine +=mi.Name;
						propType = new TypeReference( mi.ReturnType.FullName );
						ParameterInfo[] parameters = mi.GetParameters();
						methodDefine +="(";
						int j=0;
						while( c!=null )
						{
							methodDefine +=  ConversionHelpers.CoerceToTypeRef( c, new TypeReference( parameters[j].ParameterType.FullName ));
							j++;
							c=c.GetNext();
							if( c!=null )
								methodDefine += ", ";
						}
						methodDefine +=")";
					}
					else
					{
						methodDefine += inExpr.Text;
						if( c != null )
						{
							methodDefine +="(";
							while( c!=null )
							{
								methodDefine +=  c.GetText();
								c=c.GetNext();
								if( c!=null )
									methodDefine += ", ";
							}
							methodDefine +=")";
						}
					}
				}
			}
			else
			{
				ArrayList entryPoints = definition.FindMethods( inExpr.Text, i );
				if( entryPoints != null )
				{
					if( c != null )
					{
						int nIndex = ConversionHelpers.BestOverloadIndex( c, entryPoints );
						MethodInfo mi = (MethodInfo)entryPoints[nIndex];
						methodDefine += mi.Name;

						// Convert createObject with value.
						bool isCO = false;
						string coObject = null;
						if( methodDefine.ToLower().Equals("server.createobject") )
						{
							isCO = true;
							if( c.IsFlagged )
							{
								coObject = c.GetUnquotedText();
								m_data.Writer.RegisterLowerName( coObject );

								if( ConversionHelpers.IsBrowserTypeProgId( coObject ) )
								{
									methodDefine = "Request.Browser";
									propType = new TypeReference( "System.Web.HttpBrowserCapabilities" );
									m_data.Results.AddText( methodDefine, propType );
									return;
								}
								else
								{
									propType = new TypeReference( coObject );
									methodDefine = ConversionHelpers.BuildCreateObjectExpression( propType );
									m_data.Results.AddText( methodDefine, propType );
									return;
								}
							}
							else
								isCO = false;
						}

						propType = new TypeReference( mi.ReturnType.FullName );
						if( isCO )
							//Handle special createobject
							propType = new TypeReference( coObject );

						ParameterInfo[] parameters = mi.GetParameters();
						methodDefine +="(";
						int j=0;
						while( c!=null )
						{
							methodDefine +=  ConversionHelpers.CoerceToTypeRef( c, new TypeReference( parameters[j].ParameterType.FullName ));
							j++;
							c=c.GetNext();
							if( c!=null )
								methodDefine += ", ";
						}
						methodDefine +=")";
					}
					else
					{
						methodDefine = methodDefine + inExpr.Text+"()";
					}
				}
				else
				{
					propType = TypeMappings.DefaultMapping;
					methodDefine += inExpr.Text;
					if( inExpr.IsResolved )
					{
						methodDefine +="(";
						while( c!=null )
						{
							methodDefine +=  c.GetText();
							c=c.GetNext();
							if( c!=null )
								methodDefine += ", ";
						}
						methodDefine +=")";
					}
					m_data.ReportWarning( ResourceLookup.GetFormattedString( "ErrUnknow_ObjectMember", new object[] { inExpr.Text } ) );
				}
			}
		}

		if( propType == null )
			propType = TypeMappings.DefaultMapping;//default to variant

		m_data.Results.AddText( methodDefine, propType );
	}

	/// <summary>
	/// Writes obj.name = value for a Let assignment without indexes. PopNodes(2) gives the object
	/// node with the value as its next node, and a custom-kind value is resolved first when resolve
	/// is set.
	/// </summary>
	public void EmitLetStatement( string name, bool resolve )
	{
		try
		{
			ValueNode firstOpnd = m_data.Results.PopNodes(2);
			TypeReference firstType = firstOpnd.GetTypeInfo();
			if( resolve && firstOpnd.GetNext().GetKind() == MemberFlags.Custom )
				ConversionHelpers.ResolveMemberAccess( firstOpnd.GetNext() );
			// Script-defined classes go to EmitPropertyLetStatement and variant objects to the
			// untyped fallback, both before any metadata lookup.
			if( firstType.SourceScope != null )
			{
				this.EmitPropertyLetStatement( firstOpnd, name, firstType.SourceScope, null, firstOpnd.GetNext() );
				return;
			}
			if( firstType.IsVariant() )
			{
				this.WriteAssignmentFallback( firstOpnd, name, null, firstOpnd.GetNext() );
				return;
			}
			ReflectionLookup baseType = firstType.Members;
			if( XmlNameMapper.IsXmlSystemType( firstType.TypeName ) )
				name = XmlNameMapper.MapPropertyName( firstType.TypeName, name );

			string methodDefine = null;
			methodDefine = m_data.Indent;
			MethodInfo mi = null;
			SymbolNode definition = firstOpnd.GetDefinition();
			methodDefine = methodDefine + firstOpnd.GetText()+".";
			if( baseType != null || definition != null )
			{
				FieldInfo fi = null;
				if( baseType != null )
					fi = baseType.FindField( name );
				if( fi == null && definition != null )
					fi = definition.FindField( name );
				PropertyInfo pi = null;
				if( baseType != null )
					pi = baseType.FindProperty( name );
				if( pi == null && definition != null )
					pi = definition.FindProperty( name );

				if( fi != null )
				{
					methodDefine += fi.Name;
					methodDefine += " = "+firstOpnd.GetNext().GetText();
				}
				else if( pi != null )
				{
					if( pi.CanWrite )
					{
						// Can write: property.
						methodDefine += pi.Name;
						// An enum-typed property takes the value coerced to Int32; other
						// properties take it coerced to the property type.
						if( ConversionHelpers.IsEnumType( pi.PropertyType.BaseType ) )
							methodDefine += " = "+ConversionHelpers.CoerceToVbType( firstOpnd.GetNext(), MemberFlags.Int32 );
						else
							methodDefine += " = "+ConversionHelpers.CoerceToTypeRef( firstOpnd.GetNext(), new TypeReference( pi.PropertyType.FullName ) );
					}
					else
					{
						// Can't write: method.
						mi = pi.GetSetMethod();
						// With no public setter the assignment is still written as is and reported
						// as invalid.
						if( mi == null )
						{
							methodDefine += pi.Name+" = "+firstOpnd.GetNext().GetText();
							m_data.ReportError( ResourceLookup.GetFormattedString( "ErrInvalid_Assignment", new object[] { pi.Name } ) );
						}
						else
						{
							methodDefine += mi.Name+"(";
							ParameterInfo[] parameters = mi.GetParameters();
							// A setter call passes the value as the setter's first parameter,
							// coerced to that parameter's type.
							methodDefine += ConversionHelpers.CoerceToTypeRef( firstOpnd.GetNext(), new TypeReference( parameters[0].ParameterType.FullName ) );
							methodDefine +=")";
						}
					}
				}
				else
				{
					// Unknown member: array/object and XML types only warn and fall through to a
					// plain assignment, while Open is reissued as a call statement.
					if( ConversionHelpers.IsArrayOrObjectType( firstType.TypeName ) || XmlNameMapper.IsXmlSystemType( firstType.TypeName ) )
					{
						m_data.ReportWarning( ResourceLookup.GetFormattedString( "ErrUnknow_ObjectMember", new object[] { name } ) );
					}
					else if( name.ToLower().Equals("open") )
					{
						// The target and value are pushed back in their original order and
						// PushScope(0) opens a scope, since EmitCallWithStack pops that scope with
						// PopScope to decide how many nodes are its arguments.
						ExprState openExpr = new ExprState();
						openExpr.Text = name;
						openExpr.IsResolved = false;
						m_data.Results.AddNode( firstOpnd );
						m_data.Results.AddNode( firstOpnd.GetNext() );
						m_data.Results.PushScope(0);
						this.EmitCallWithStack( openExpr );
						return;
					}
					methodDefine += name;
					methodDefine += " = "+firstOpnd.GetNext().GetText();
				}
			}
			else
			{
				m_data.ReportWarning( ResourceLookup.GetFormattedString( "ErrUnknow_ObjectType", new object[] { firstOpnd.GetText() } ) );
				methodDefine += name;
				methodDefine += " = "+firstOpnd.GetNext().GetText();
			}
			methodDefine += "\r\n";
			m_data.Writer.WriteBody( methodDefine );
		}
		catch(Exception ee)
		{
			// Failures are reported with the exception text and nothing is written.
			m_data.ReportError( ee.ToString() );
		}
	}

	/// <summary>
	/// Writes obj.name(args) = value. The stack holds the object, then its argument lists, then the
	/// value on top; listCount records how many lists there were before any pop, and i counts the
	/// first list's nodes.
	/// </summary>
	public void EmitSetStatement( string name, bool resolve )
	{
		try
		{
			ValueNode value = m_data.Results.PopNodes(1);
			System.Collections.Stack args = m_data.Results.DetachNodes();
			int listCount = args.Count;
			if( resolve && value.GetKind() == MemberFlags.Custom )
				ConversionHelpers.ResolveMemberAccess( value );
			string methodDefine = null;
			methodDefine = m_data.Indent;
			int i = 0;
			ValueNode c = null;
			if( args != null && args.Count > 0 )
			{
				c = (ValueNode) args.Peek();
				for( ; c!=null; c=c.GetNext() )
					i++;
			}
			ValueNode first = m_data.Results.PopNodes(1);
			SymbolNode definition = first.GetDefinition();
			TypeReference firstType = first.GetTypeInfo();
			// Here variant bases go to the fallback before the script-class check, the reverse of
			// EmitLetStatement's order.
			if( firstType.IsVariant() )
			{
				this.WriteAssignmentFallback( first, name, args, value );
				return;
			}
			if( firstType.SourceScope != null )
			{
				this.EmitPropertyLetStatement( first, name, firstType.SourceScope, args, value );
				return;
			}
			ReflectionLookup baseType = firstType.Members;
			// Without reflection metadata the untyped fallback writes the assignment, so the
			// definition only serves as a per-member fallback below.
			if( baseType == null )
			{
				this.WriteAssignmentFallback( first, name, args, value );
				return;
			}
			if( XmlNameMapper.IsXmlSystemType( firstType.TypeName ) )
				name = XmlNameMapper.MapPropertyName( firstType.TypeName, name );

			methodDefine = methodDefine + first.GetText()+".";
			FieldInfo fi = baseType.FindField( name );
			if( fi == null && definition != null )
				fi = definition.FindField( name );
			PropertyInfo pi = baseType.FindProperty( name );
			if( pi == null && definition != null )
				pi = definition.FindProperty( name );

			if( fi != null )
			{
				methodDefine += fi.Name;
				methodDefine += "(";
				// Field assignments always pop and parenthesise the first list; with no list on
				// the stack Pop throws and the catch below reports an unknown-member warning.
				c = (ValueNode) args.Pop();
				while( c!=null )
				{
					methodDefine += c.GetText();
					c = c.GetNext();
					if( c!=null )
						methodDefine += ", ";
				}
				methodDefine += ")";
				methodDefine += " = "+value.GetText();
			}
			else if( pi != null )
			{
				if( ConversionHelpers.IsCookieCollectionType( pi.PropertyType.FullName ) )
				{
					// A cookie collection with one list sets the cookie's Value, e.g.
					// Response.Cookies("c") = v becomes Response.Cookies("c").Value = v. With two
					// lists the second indexes Values, and indexes that are not variant, string or
					// custom get " - 1".
					if( listCount == 1 )
					{
						methodDefine += pi.Name;
						methodDefine += "(";
						c = (ValueNode) args.Pop();
						while( c!=null )
						{
							methodDefine += c.GetText();
							c = c.GetNext();
							if( c!=null )
								methodDefine += ", ";
						}
						methodDefine += ").Value = ";
						methodDefine += value.GetText();
					}
					else
					{
						methodDefine += pi.Name+"(";
						c = (ValueNode) args.Pop();
						while( c!=null )
						{
							methodDefine += c.GetText();
							c = c.GetNext();
							if( c!=null )
								methodDefine += ", ";
						}
						methodDefine += ").Values(";
						c = (ValueNode) args.Pop();
						TypeReference argType = null;
						while( c!=null )
						{
							argType = c.GetTypeInfo();
							if( argType.IsVariant() || argType.Kind == MemberFlags.String || argType.Kind == MemberFlags.Custom )
								methodDefine += c.GetText();
							else
								methodDefine += c.GetText()+" - 1";
							c = c.GetNext();
							if( c!=null )
								methodDefine += ", ";
						}
						methodDefine += ")";
						methodDefine += " = "+value.GetText();
					}
				}
				else if( pi.CanWrite )
				{
					methodDefine += pi.Name;
					// Parentheses appear only when the first list has nodes, but the list is
					// popped either way.
					if( i > 0 )
						methodDefine += "(";
					c = (ValueNode) args.Pop();
					while( c!=null )
					{
						methodDefine += c.GetText();
						c = c.GetNext();
						if( c!=null )
							methodDefine += ", ";
					}
					if( i > 0 )
						methodDefine += ")";
					// ADO Fields-type properties assign through .Value when indexed; other types
					// may get a holder property name from MapValueHolderProperty appended.
					if( ConversionHelpers.IsAdoFieldsType( pi.PropertyType.FullName ) )
					{
						if( i > 0 )
							methodDefine += ".Value";
					}
					else
					{
						string holder = ConversionHelpers.MapValueHolderProperty( pi.PropertyType.FullName );
						if( holder != null )
							methodDefine += "."+holder;
					}
					methodDefine += " = ";
					methodDefine += value.GetText();
				}
				else
				{
					// A property that is not writable but has a public setter is written as a
					// setter call, with the indexes coerced to its parameters and the value
					// appended last.
					MethodInfo mi = pi.GetSetMethod(false);
					if( mi != null )
					{
						methodDefine += mi.Name;
						methodDefine += "(";
						ParameterInfo[] parameters = mi.GetParameters();
						int j = 0;
						c = (ValueNode) args.Pop();
						while( c!=null )
						{
							methodDefine += ConversionHelpers.CoerceToTypeRef( c, new TypeReference( parameters[j].ParameterType.FullName ) );
							c = c.GetNext();
							if( c!=null )
								methodDefine += ", ";
							j++;
						}
						methodDefine += ",";
						methodDefine += value.GetText();
						methodDefine += ")";
					}
					else
					{
						methodDefine += pi.Name;
						if( i > 0 )
							methodDefine += "(";
						c = (ValueNode) args.Pop();
						while( c!=null )
						{
							methodDefine += c.GetText();
							c = c.GetNext();
							if( c!=null )
								methodDefine += ", ";
						}
						if( i > 0 )
							methodDefine += ")";
						if( ConversionHelpers.IsAdoFieldsType( pi.PropertyType.FullName ) )
						{
							if( i > 0 )
								methodDefine += ".Value";
						}
						else
						{
							string holder = ConversionHelpers.MapValueHolderProperty( pi.PropertyType.FullName );
							if( holder != null )
								methodDefine += "."+holder;
						}
						methodDefine += " = ";
						methodDefine += value.GetText();
					}
				}
			}
			else if( ConversionHelpers.IsScriptingDictionaryKey( firstType.TypeName, name ) )
			{
				// Dictionary-key and mail-value assignments become setKey(k, v) and setValue(k,
				// v), taking the first node of the first list as the key.
				methodDefine += "setKey(";
				c = (ValueNode) args.Pop();
				methodDefine += c.GetText();
				methodDefine += ", ";
				methodDefine += value.GetText();
				methodDefine += ")";
			}
			else if( ConversionHelpers.IsCdontsMailValue( firstType.TypeName, name ) )
			{
				methodDefine += "setValue(";
				c = (ValueNode) args.Pop();
				methodDefine += c.GetText();
				methodDefine += ", ";
				methodDefine += value.GetText();
				methodDefine += ")";
			}
			else
			{
				if( ConversionHelpers.IsArrayOrObjectType( firstType.TypeName ) || XmlNameMapper.IsXmlSystemType( firstType.TypeName ) )
				{
					m_data.ReportWarning( ResourceLookup.GetFormattedString( "ErrUnknow_ObjectMember", new object[] { name } ) );
					this.WriteAssignmentFallback( first, name, args, value );
					return;
				}
				// A method with one more parameter than the indexes is looked for, the value being
				// the extra last argument. Each index is followed by ", " so the value completes
				// the list, e.g. obj.M(1) = v becomes obj.M(1, v).
				ArrayList entryPoints = baseType.FindMethods( name, i+1 );
				if( entryPoints == null && definition != null )
					entryPoints = definition.FindMethods( name, i+1 );
				if( entryPoints != null )
				{
					MethodInfo mi = (MethodInfo)entryPoints[0];
					methodDefine += mi.Name;
					ParameterInfo[] parameters = mi.GetParameters();
					methodDefine += "(";
					int j = 0;
					if( args != null && args.Count > 0 )
					{
						c = (ValueNode) args.Pop();
						while( c!=null )
						{
							methodDefine += ConversionHelpers.CoerceToTypeRef( c, new TypeReference( parameters[j].ParameterType.FullName ) );
							j++;
							c = c.GetNext();
							methodDefine += ", ";
						}
					}
					methodDefine += value.GetText();
					methodDefine += ")";
				}
				else
				{
					this.WriteAssignmentFallback( first, name, args, value );
					m_data.ReportWarning( ResourceLookup.GetFormattedString( "ErrUnknow_ObjectMember", new object[] { name } ) );
					return;
				}
			}
			methodDefine += "\r\n";
			m_data.Writer.WriteBody( methodDefine );
		}
		catch
		{
			// Any exception, including Pop on an empty argument stack, ends as an unknown-member
			// warning with nothing written.
			m_data.ReportWarning( ResourceLookup.GetFormattedString( "ErrUnknow_ObjectMember", new object[] { name } ) );
		}
	}

	/// <summary>
	/// Call statement whose arguments were counted with a scope: PopScope gives the count, PopNodes
	/// returns that many nodes as one list, then the base is popped. Variant bases and unmatched
	/// members are written through PushMemberFallback, with the single list wrapped in a new stack.
	/// </summary>
	public void EmitCallWithStack( ExprState inExpr )
	{
		int i = m_data.Results.PopScope();
		ValueNode nArgs = m_data.Results.PopNodes(i);
		if( inExpr.Text.ToLower().Equals("write") )
		{
			this.MarkByRefArguments( nArgs );
		}
		string methodDefine = "";
		ValueNode first = m_data.Results.PopNodes(1);
		SymbolNode definition = first.GetDefinition();
		TypeReference firstType = first.GetTypeInfo();

		if( firstType.IsVariant() )
		{
			m_data.ReportWarning( ResourceLookup.GetFormattedString( "ErrUnknow_ObjectType", new object[] { first.GetText() } ) );
			System.Collections.Stack argLists = new System.Collections.Stack();
			argLists.Push( nArgs );
			this.PushMemberFallback( first, inExpr.Text, argLists );
			m_data.Writer.WriteBody( m_data.Indent );
			m_data.Writer.WriteBody( m_data.Results.PopNodes(1).GetText() );
			m_data.Writer.WriteBody( "\r\n" );
			return;
		}

		if( firstType.SourceScope != null )
		{
			this.EmitProcedureStatement( first, inExpr, firstType.SourceScope, i, nArgs );
			return;
		}

		ReflectionLookup baseType = firstType.Members;
		if( XmlNameMapper.IsXmlSystemType( firstType.TypeName ) )
		{
			if( XmlNameMapper.IsXmlSpecialMethod( inExpr.Text ) )
			{
				XmlNameMapper.EmitXmlCall( m_data, inExpr.Text, first, nArgs, i );
				m_data.Writer.WriteBody( m_data.Indent );
				m_data.Writer.WriteBody( m_data.Results.PopNodes(1).GetText() );
				m_data.Writer.WriteBody( "\r\n" );
				return;
			}
			inExpr.Text = XmlNameMapper.MapPropertyName( firstType.TypeName, inExpr.Text );
		}

		ArrayList entryPoints = null;
		if( baseType != null )
			entryPoints = baseType.FindMethods( inExpr.Text, i );
		if( entryPoints == null && definition != null )
			entryPoints = definition.FindMethods( inExpr.Text, i );

		if( entryPoints != null )
		{
			methodDefine = methodDefine + first.GetText()+".";
			int nIndex = ConversionHelpers.BestOverloadIndex( nArgs, entryPoints );
			MethodInfo mi = (MethodInfo)entryPoints[nIndex];
			ParameterInfo[] parameters = mi.GetParameters();
			methodDefine += mi.Name;
			methodDefine += "(";
			int j = 0;
			for( ; nArgs!=null; nArgs=nArgs.GetNext() )
			{
				methodDefine += ConversionHelpers.CoerceToTypeRef( nArgs, new TypeReference( parameters[j].ParameterType.FullName ) );
				j++;
				if( j != i )
					methodDefine += ", ";
			}
			methodDefine += ")";
		}
		else if( ConversionHelpers.IsMailSendMethod( firstType, inExpr.Text ) )
		{
			methodDefine = "SmtpMail.Send(";
			if( i == 0 )
				methodDefine += first.GetText();
			else
			{
				int k = 0;
				for( ; nArgs!=null; nArgs=nArgs.GetNext() )
				{
					methodDefine += nArgs.GetText();
					k++;
					if( k != i )
						methodDefine += ", ";
				}
			}
			methodDefine += ")";
		}
		else
		{
			m_data.ReportWarning( ResourceLookup.GetFormattedString( "ErrUnknow_ObjectMember", new object[] { inExpr.Text } ) );
			System.Collections.Stack argLists = new System.Collections.Stack();
			argLists.Push( nArgs );
			this.PushMemberFallback( first, inExpr.Text, argLists );
			m_data.Writer.WriteBody( m_data.Indent );
			m_data.Writer.WriteBody( m_data.Results.PopNodes(1).GetText() );
			m_data.Writer.WriteBody( "\r\n" );
			return;
		}
		m_data.Writer.WriteBody( m_data.Indent+methodDefine+"\r\n" );
	}

	/// <summary>
	/// Binds the argument types of a call to the parameters of a script-defined procedure.
	/// </summary>
	public void EmitProcedureArguments( ValueNode var, ExprState inExpr, SymbolNode scope, int nArgs, ValueNode args )
	{
		// Members are searched among the class scope's children; KindNone and KindFrozen members
		// take no argument binding and are reported.
		SymbolNode member = m_data.Symbols.FindInTree( scope.FirstChild, inExpr.Text );
		if( member == null )
		{
			m_data.ReportError( ResourceLookup.GetFormattedString( "ErrUnknow_ObjectMember", new object[] { inExpr.Text } ) );
			return;
		}
		if( member.Kind == SymbolTable.KindNone || member.Kind == SymbolTable.KindFrozen )
		{
			m_data.ReportError( ResourceLookup.GetFormattedString( "ErrUnknow_ObjectMember", new object[] { member.LookupKey } ) );
			return;
		}
		if( member.Kind == SymbolTable.KindPending || member.Kind == SymbolTable.KindVoid || member.Kind == SymbolTable.KindDeferred )
		{
			// A deferred member redirects to its Context.ReadAccessor entry before its parameters are read,
			// so types are bound to that procedure's parameters.
			if( member.IsDeferred && member.Context.ReadAccessor != null )
				member = member.Context.ReadAccessor;
			ValueNode arg = args;
			SymbolNode param = null;
			SymbolNode source = null;
			// Each parameter entry consumes one argument node in order, so the list must hold at
			// least as many arguments as the procedure has parameters.
			if( member.Entries != null )
			{
				for( int k = 0; k < member.Entries.Count; k++ )
				{
					param = (SymbolNode) member.Entries[k];
					if( param.ResultType == null )
						param.ResultType = TypeMappings.DefaultMapping;
					source = arg.GetDefinition();
					TypeReference argType = arg.GetTypeInfo();
					// A custom-kind argument is resolved when the parameter's type cannot be
					// resolved yet; its symbol is then dropped, so no source scope or dependency
					// is recorded for it.
					if( argType.Kind == MemberFlags.Custom && !param.CanResolve() )
					{
						ConversionHelpers.ResolveMemberAccess( arg );
						source = null;
						argType = arg.GetTypeInfo();
					}
					if( source != null )
						param.AddSourceScope( source );
					// A closed parameter records the argument's symbol as its dependent, while an
					// open parameter is added as a dependent of that symbol. In every case the
					// parameter's type is updated from the argument's type.
					if( param.IsClosed() )
					{
						if( source != null )
							param.AddDependent( source );
						param.Update( argType );
					}
					else if( param.IsOpen() )
					{
						param.Update( argType );
						if( source != null )
							source.AddDependent( param );
					}
					else
						param.Update( argType );
					arg = arg.GetNext();
				}
			}
		}
	}

	/// <summary>
	/// Writes a call statement on a member of a script-defined class as obj.Name(args).
	/// </summary>
	public void EmitProcedureStatement( ValueNode var, ExprState inExpr, SymbolNode scope, int nArgs, ValueNode args )
	{
		SymbolNode member = m_data.Symbols.FindInTree( scope.FirstChild, inExpr.Text );
		string methodDefine = m_data.Indent;
		methodDefine = methodDefine + var.GetText()+".";
		// An unknown member is still written with its arguments verbatim, then reported.
		if( member == null )
		{
			methodDefine += inExpr.Text;
			methodDefine += "(";
			for( ; args!=null; args=args.GetNext() )
			{
				methodDefine += args.GetText();
				if( args.GetNext() != null )
					methodDefine += ", ";
			}
			methodDefine += ")";
			m_data.Writer.WriteBody( methodDefine+"\r\n" );
			m_data.ReportError( ResourceLookup.GetFormattedString( "ErrUnknow_ObjectMember", new object[] { inExpr.Text } ) );
			return;
		}
		if( member.Kind == SymbolTable.KindNone || member.Kind == SymbolTable.KindFrozen )
		{
			m_data.ReportError( ResourceLookup.GetFormattedString( "ErrUnknow_ObjectMember", new object[] { member.LookupKey } ) );
		}
		else if( member.Kind == SymbolTable.KindPending || member.Kind == SymbolTable.KindVoid || member.Kind == SymbolTable.KindDeferred )
		{
			if( member.Kind == SymbolTable.KindDeferred && member.Context.ReadAccessor != null )
				member = member.Context.ReadAccessor;
			methodDefine += member.Name;
			methodDefine += "(";
			TypeReference argType = null;
			if( member.Entries != null )
			{
				// The loop stops at the shorter of the parameter and argument lists; a complete
				// parameter receiving a variant argument takes the raw text, and anything else is
				// coerced to the parameter's type.
				for( int k = 0; k < member.Entries.Count && args != null; k++ )
				{
					SymbolNode param = (SymbolNode) member.Entries[k];
					if( param.ResultType == null )
						param.ResultType = TypeMappings.DefaultMapping;
					if( args != null )
						argType = args.GetTypeInfo();
					else
						argType = TypeMappings.DefaultMapping;
					if( argType.Kind == MemberFlags.Custom && !param.CanResolve() )
					{
						ConversionHelpers.ResolveMemberAccess( args );
						argType = args.GetTypeInfo();
					}
					if( param.IsComplete() && argType.IsVariant() )
						methodDefine += args.GetText();
					else
						methodDefine += ConversionHelpers.CoerceToTypeRef( args, param.ResultType );
					args = args.GetNext();
					if( args != null )
						methodDefine += ", ";
				}
			}
			methodDefine += ")";
		}
		m_data.Writer.WriteBody( methodDefine+"\r\n" );
	}

	/// <summary>
	/// Writes an assignment to a member of a script-defined class; exceptions are swallowed without
	/// any report.
	/// </summary>
	public void EmitPropertyLetStatement( ValueNode var, string name, SymbolNode scope, System.Collections.Stack args, ValueNode value )
	{
		try
		{
			SymbolNode member = m_data.Symbols.FindInTree( scope.FirstChild, name );
			string methodDefine = m_data.Indent;
			methodDefine = methodDefine + var.GetText()+".";
			if( member == null )
			{
				methodDefine += name;
				methodDefine += " = "+value.GetText();
				m_data.Writer.WriteBody( methodDefine+"\r\n" );
				m_data.ReportError( ResourceLookup.GetFormattedString( "ErrUnknow_ObjectMember", new object[] { name } ) );
				return;
			}
			if( member.Kind == SymbolTable.KindNone )
			{
				// A plain member is assigned directly, an array member at its index.
				methodDefine += member.Name;
				// Array members take the first argument list as indexes, each coerced to Int32,
				// e.g. obj.Arr(i) = v.
				if( member.IsArrayKnown() && args != null && args.Count > 0 )
				{
					ValueNode index = (ValueNode) args.Pop();
					methodDefine += "(";
					while( index != null )
					{
						methodDefine += ConversionHelpers.CoerceToVbType( index, MemberFlags.Int32 );
						index = index.GetNext();
						if( index != null )
							methodDefine += ", ";
					}
					methodDefine += ")";
				}
				methodDefine = methodDefine + " = " + value.GetText() + "\r\n";
			}
			else if( member.Kind == SymbolTable.KindPending || member.Kind == SymbolTable.KindVoid || member.Kind == SymbolTable.KindDeferred )
			{
				// For a property assignment the deferred member redirects to Context.EffectiveAccessor, while call
				// paths use Context.ReadAccessor.
				if( member.IsDeferred && member.Context.EffectiveAccessor != null )
					member = member.Context.EffectiveAccessor;
				methodDefine += member.Name;
				string argList = null;
				ValueNode arg = null;
				// argList stays null when there are no indexes, so the name is written without
				// parentheses rather than with ().
				if( args != null )
					arg = (ValueNode) args.Pop();
				while( arg != null )
				{
					if( argList == null )
						argList = "";
					argList += arg.GetText();
					arg = arg.GetNext();
					if( arg != null )
						argList += ", ";
				}
				if( argList != null )
					methodDefine += "("+argList+")";
				methodDefine += " = ";
				methodDefine += value.GetText();
				methodDefine += "\r\n";
			}
			m_data.Writer.WriteBody( methodDefine );
		}
		catch{}
	}

	/// <summary>
	/// Pushes "object.member(args)..." as an expression of unknown type.
	/// </summary>
	private void PushMemberFallback( ValueNode first, string methodName, System.Collections.Stack argLists )
	{
		// Pops every list from argLists, top first, and appends each as its own parenthesised
		// group, e.g. lists (1) then (2) give obj.m(1)(2); the caller's stack is left empty.
		string methodDefine = first.GetText()+".";
		methodDefine += methodName;
		if( argLists != null )
		{
			for( int k = argLists.Count; k > 0; k-- )
			{
				ValueNode arg = (ValueNode) argLists.Pop();
				methodDefine += "(";
				while( arg != null )
				{
					methodDefine += arg.GetText();
					arg = arg.GetNext();
					if( arg != null )
						methodDefine += ", ";
				}
				methodDefine += ")";
			}
		}
		m_data.Results.AddText( methodDefine, TypeMappings.ReferenceMapping );
	}

	/// <summary>
	/// Writes "object.member(args)... = value" without type checking.
	/// </summary>
	private void WriteAssignmentFallback( ValueNode first, string name, System.Collections.Stack argLists, ValueNode value )
	{
		// Starting from null is harmless: appending a string to null in C# yields the string.
		string methodDefine = null;
		methodDefine += m_data.Indent;
		methodDefine = methodDefine + first.GetText() + "." + name;
		ValueNode arg = null;
		if( argLists != null )
		{
			for( int k = argLists.Count; k > 0; k-- )
			{
				arg = (ValueNode) argLists.Pop();
				methodDefine += "(";
				while( arg != null )
				{
					methodDefine += arg.GetText();
					arg = arg.GetNext();
					if( arg != null )
						methodDefine += ", ";
				}
				methodDefine += ")";
			}
		}
		methodDefine = methodDefine + " = " + value.GetText();
		methodDefine += "\r\n";
		m_data.Writer.WriteBody( methodDefine );
	}

	/// <summary>
	/// Records types for an assignment to a member of a script-defined class without writing
	/// output.
	/// </summary>
	public void BindArguments( ValueNode var, string name, SymbolNode scope, System.Collections.Stack args, ValueNode value )
	{
		SymbolNode member = m_data.Symbols.FindInTree( scope.FirstChild, name );
		if( member == null )
		{
			m_data.ReportError( ResourceLookup.GetFormattedString( "ErrUnknow_ObjectMember", new object[] { name } ) );
			return;
		}
		// A plain member takes the value's type only when it has none yet; a typed member is left
		// unchanged.
		if( member.Kind == SymbolTable.KindNone )
		{
			if( member.ResultType == null )
			{
				member.ResultType = value.GetTypeInfo();
				return;
			}
		}
		else if( member.Kind == SymbolTable.KindPending || member.Kind == SymbolTable.KindVoid || member.Kind == SymbolTable.KindDeferred )
		{
			// Assignment binding always follows Context.EffectiveAccessor for deferred members.
			if( member.Kind == SymbolTable.KindDeferred )
				member = member.Context.EffectiveAccessor;
			// Indexes come from the first list, and when they run out the value takes their place:
			// for entries (i, v), args (1) and value x, i is bound from 1 and v from x.
			ValueNode arg = null;
			if( args != null )
				arg = (ValueNode) args.Pop();
			SymbolNode param = null;
			SymbolNode source = null;
			if( member.Entries != null )
			{
				for( int k = 0; k < member.Entries.Count; k++ )
				{
					param = (SymbolNode) member.Entries[k];
					if( param.ResultType == null )
						param.ResultType = TypeMappings.DefaultMapping;
					if( arg == null )
						arg = value;
					source = arg.GetDefinition();
					TypeReference argType = arg.GetTypeInfo();
					if( argType.Kind == MemberFlags.Custom && !param.CanResolve() )
					{
						ConversionHelpers.ResolveMemberAccess( arg );
						source = null;
						argType = arg.GetTypeInfo();
					}
					if( source != null )
						param.AddSourceScope( source );
					if( param.IsClosed() )
					{
						if( source != null )
							param.AddDependent( source );
						param.Update( argType );
					}
					else if( param.IsOpen() )
					{
						// Unlike EmitProcedureArguments, an open parameter always resolves the
						// argument before taking its type.
						ConversionHelpers.ResolveMemberAccess( arg );
						param.Update( arg.GetTypeInfo() );
						if( source != null )
							source.AddDependent( param );
					}
					else
						param.Update( argType );
					arg = arg.GetNext();
				}
			}
		}
	}

	/// <summary>
	/// Walks the argument list and resolves each custom-kind node in place; other nodes are left
	/// untouched, and nothing is written or pushed.
	/// </summary>
	public void MarkByRefArguments( ValueNode nArgs )
	{
		for( ValueNode eTemp = nArgs; eTemp != null; eTemp = eTemp.GetNext() )
		{
			MemberFlags kind = eTemp.GetKind();
			if( kind == MemberFlags.Custom )
				ConversionHelpers.ResolveMemberAccess( eTemp );
		}
	}

	/// <summary>
	/// Expression form for members of a script-defined class: pushes obj.Name with any arguments,
	/// typed by the member's ResultType.
	/// </summary>
	public void EmitCallExpression( ValueNode var, ExprState inExpr, SymbolNode scope, int nArgs, System.Collections.Stack args )
	{
		SymbolNode member = m_data.Symbols.FindInTree( scope.FirstChild, inExpr.Text );
		string methodDefine = null;
		methodDefine = var.GetText()+".";
		// An unknown member is pushed verbatim through the one-argument AddText overload and
		// reported.
		if( member == null )
		{
			ValueNode c = null;
			if( nArgs > 0 )
				c = (ValueNode) args.Pop();
			methodDefine += inExpr.Text;
			if( c != null )
			{
				methodDefine += "(";
				while( c != null )
				{
					methodDefine += c.GetText();
					c = c.GetNext();
					if( c != null )
						methodDefine += ", ";
				}
				methodDefine += ")";
			}
			m_data.Results.AddText( methodDefine );
			m_data.ReportError( ResourceLookup.GetFormattedString( "ErrUnknow_ObjectMember", new object[] { inExpr.Text } ) );
			return;
		}
		// A plain member accepts arguments only as array indexes, coerced to Int32; arguments on a
		// non-array member are reported as an invalid call and are not written.
		if( member.Kind == SymbolTable.KindNone || member.Kind == SymbolTable.KindFrozen )
		{
			methodDefine += member.Name;
			if( member.IsArrayKnown() && args != null && nArgs > 0 )
			{
				ValueNode index = (ValueNode) args.Pop();
				methodDefine += "(";
				for( int k = 0; k < nArgs; k++ )
				{
					methodDefine += ConversionHelpers.CoerceToVbType( index, MemberFlags.Int32 );
					index = index.GetNext();
					if( index != null )
						methodDefine += ", ";
				}
				methodDefine += ")";
			}
			else if( nArgs != 0 )
			{
				m_data.ReportError( ResourceLookup.GetFormattedString( "ErrInvalid_Call", new object[] { inExpr.Text } ) );
			}
		}
		else if( member.Kind == SymbolTable.KindDeferred )
		{
			// Deferred members are written by name only, without any arguments.
			methodDefine += member.Name;
			// A deferred member without a Context.ReadAccessor entry is reported as an invalid property call
			// and is written without arguments.
			if( member.Context.ReadAccessor == null )
			{
				m_data.ReportError( ResourceLookup.GetFormattedString( "ErrInvalid_PropertyCall", new object[] { member.LookupKey } ) );
			}
		}
		else if( member.Kind == SymbolTable.KindPending || member.Kind == SymbolTable.KindVoid )
		{
			methodDefine += member.Name;
			methodDefine += "(";
			ValueNode arg = null;
			if( nArgs > 0 )
				arg = (ValueNode) args.Pop();
			SymbolNode param = null;
			TypeReference argType = null;
			// Parameters are indexed by argument position, so a call must not pass more arguments
			// than the member has entries. A null parameter type is set through Update, and
			// coercion follows the same complete/variant rule as EmitProcedureStatement.
			if( member.Entries != null && member.Entries.Count > 0 )
			{
				for( int k = 0; k < nArgs; k++ )
				{
					param = (SymbolNode) member.Entries[k];
					if( param.ResultType == null )
						param.Update( TypeMappings.DefaultMapping );
					argType = arg.GetTypeInfo();
					if( argType.Kind == MemberFlags.Custom && !param.CanResolve() )
					{
						ConversionHelpers.ResolveMemberAccess( arg );
						argType = arg.GetTypeInfo();
					}
					if( param.IsComplete() && argType.IsVariant() )
						methodDefine += arg.GetText();
					else
						methodDefine += ConversionHelpers.CoerceToTypeRef( arg, param.ResultType );
					arg = arg.GetNext();
					if( arg != null )
						methodDefine += ", ";
				}
			}
			methodDefine += ")";
		}
		// The pushed node carries the member's own ResultType.
		m_data.Results.AddText( methodDefine, member.ResultType );
	}

	/// <summary>
	/// Reference-context counterpart of EmitCallExpression that also binds argument types into the
	/// member's parameters, as EmitProcedureArguments does.
	/// </summary>
	public void EmitProcedureInvocation( ValueNode var, ExprState inExpr, SymbolNode scope, int nArgs, System.Collections.Stack args )
	{
		SymbolNode member = m_data.Symbols.FindInTree( scope.FirstChild, inExpr.Text );
		if( member == null )
		{
			m_data.ReportError( ResourceLookup.GetFormattedString( "ErrUnknow_ObjectMember", new object[] { inExpr.Text } ) );
			return;
		}
		string methodDefine = null;
		methodDefine = var.GetText()+".";
		// Plain and frozen members follow the same array-index rule as EmitCallExpression.
		if( member.Kind == SymbolTable.KindNone || member.Kind == SymbolTable.KindFrozen )
		{
			methodDefine += member.Name;
			if( member.IsArrayKnown() && args != null && nArgs > 0 )
			{
				ValueNode index = (ValueNode) args.Pop();
				methodDefine += "(";
				for( int k = 0; k < nArgs; k++ )
				{
					methodDefine += ConversionHelpers.CoerceToVbType( index, MemberFlags.Int32 );
					index = index.GetNext();
					if( index != null )
						methodDefine += ", ";
				}
				methodDefine += ")";
			}
			else if( nArgs != 0 )
			{
				m_data.ReportError( ResourceLookup.GetFormattedString( "ErrInvalid_Call", new object[] { inExpr.Text } ) );
			}
		}
		else if( member.Kind == SymbolTable.KindPending || member.Kind == SymbolTable.KindVoid || member.Kind == SymbolTable.KindDeferred )
		{
			// The missing Context.ReadAccessor entry is only reported; the member is still written as a call
			// with its arguments bound.
			if( member.Kind == SymbolTable.KindDeferred && member.Context.ReadAccessor == null )
			{
				m_data.ReportError( ResourceLookup.GetFormattedString( "ErrInvalid_PropertyCall", new object[] { member.LookupKey } ) );
			}
			methodDefine += member.Name;
			methodDefine += "(";
			ValueNode arg = null;
			if( nArgs > 0 )
				arg = (ValueNode) args.Pop();
			SymbolNode param = null;
			SymbolNode source = null;
			// Binding starts only when an argument list was popped. It then walks every entry and
			// resolves the argument for open parameters, as BindArguments does.
			if( member.Entries != null && arg != null )
			{
				for( int k = 0; k < member.Entries.Count; k++ )
				{
					param = (SymbolNode) member.Entries[k];
					if( param.ResultType == null )
						param.ResultType = TypeMappings.DefaultMapping;
					source = arg.GetDefinition();
					TypeReference argType = arg.GetTypeInfo();
					if( argType.Kind == MemberFlags.Custom && !param.CanResolve() )
					{
						ConversionHelpers.ResolveMemberAccess( arg );
						source = null;
						argType = arg.GetTypeInfo();
					}
					if( source != null )
						param.AddSourceScope( source );
					if( param.IsClosed() )
					{
						if( source != null )
							param.AddDependent( source );
						param.Update( argType );
					}
					else if( param.IsOpen() )
					{
						ConversionHelpers.ResolveMemberAccess( arg );
						param.Update( arg.GetTypeInfo() );
						if( source != null )
							source.AddDependent( param );
					}
					else
						param.Update( argType );
					arg = arg.GetNext();
				}
			}
		}
		m_data.Results.AddText( methodDefine, member.ResultType );
	}
}
